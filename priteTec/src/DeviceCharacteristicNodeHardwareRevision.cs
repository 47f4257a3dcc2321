/*
 * Shows a hardware revision characteristic as a read-only node with no unit, turning small numbers
 * into letters.
 */
using Calsaria.WyBus;

using Serilog;
using System.Threading;

namespace priteTec
{
    public class DeviceCharacteristicNodeHardwareRevision : DeviceCharacteristicNode
    {

        public override string Value
        {
            get
            {

                ushort v = 0;
                // 0 shows "_", 1 to 33 map to the character v + 'A' - 1 (1 gives A, 3 gives C),
                // and larger or non-numeric values show unchanged.
                if (ushort.TryParse(_characteristic.Value, out v))
                {
                    if (v > 33) return _characteristic.Value;
                    if (v == 0) return "_";
                    return ((char)(v + 'A' - 1)).ToString();
                }
                else
                {
                    return _characteristic.Value;
                }
            }
        }

        public override string Unit { get { return ""; } }


        public DeviceCharacteristicNodeHardwareRevision(CalsariaCharacteristicBase characteristic, CancellationToken token) : base(characteristic, token)
        {
            IsWritable = false;
        }

    }
}
