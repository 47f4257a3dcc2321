/*
 * Pairs a name with an integer value, and ToString returns only the name, so the entry displays by
 * name.
 */
namespace priteTec
{
    public class LogLevelEntry
    {
        public string Name { get; set; }
        public int Value { get; set; }

        public LogLevelEntry(string name, int value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
