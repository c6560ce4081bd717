/*
 * Holds one received MQTT message as raw text, with its four-character type code and the inverter
 * command mapped from it.
 */
using LORNEREX.Inverter.CMD;

namespace LORNEREX.MQTTSever.Class
{
    public class ReciveEntity
    {
        public string ReciveData { set; get; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public InverterCMD CMD { get; set; }

    }
}
