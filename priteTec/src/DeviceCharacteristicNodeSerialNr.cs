/*
 * Shows a serial number characteristic as a read-only node with no unit: text that parses as an
 * unsigned 64-bit number is formatted through CalsariaSerialNr, anything else is shown unchanged.
 */
using Calsaria.WyBus;

using Serilog;
using System;
using System.Threading;

namespace priteTec
{
    public class DeviceCharacteristicNodeSerialNr : DeviceCharacteristicNode
    {

        public override string Value
        {
            get
            {

                UInt64 v = 0;
                if( UInt64.TryParse(_characteristic.Value, out v)){
                    return new CalsariaSerialNr( v).ToString();
                } else
                {
                    return _characteristic.Value;
                }
            }
        }

        public override string Unit { get { return ""; } }


        public DeviceCharacteristicNodeSerialNr(CalsariaCharacteristicBase characteristic, CancellationToken token) : base(characteristic, token)
        {
            // Set after the base constructor, which may have made the node writable.
            IsWritable = false;
        }

    }
}
