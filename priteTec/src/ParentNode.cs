/*
 * Holds only whether a node is expanded, as a settable flag.
 */
namespace priteTec
{
    public class ParentNode
    {
        public bool IsExpanded { get; set; }
    }
}
