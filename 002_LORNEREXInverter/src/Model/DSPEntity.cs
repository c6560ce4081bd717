/*
 * Describes a DSP parameter read or write as a start address and length plus a list of entries
 * whose addresses and values are kept as text.
 */
using System.Collections.Generic;
using System.Security.AccessControl;

namespace LORNEREX.Inverter.Model
{
    public class DSPEntity
    {

        public ushort Addr {  get; set; }
        /// <summary>
        /// Defaults to 0, so a length must be set explicitly for any non-empty range.
        /// </summary>
        public ushort Length { get; set; } = 0;
        public List<DSPValue> dSPValues {  get; set; } = new List<DSPValue>();

    }

    public class DSPValue
    {
        public string addr { get; set; }
        public string value { get; set; }
        public string Recive_value { get; set; }

        public string DataType {  get; set; }
    }

}
