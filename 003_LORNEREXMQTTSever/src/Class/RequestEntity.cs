/*
 * Describes one outgoing inverter request: its payload text, type code, command and reason, plus
 * retry, timeout and busy settings and a holder for the operation's result.
 */
using LORNEREX.Inverter.CMD;
using LORNEREX.Inverter.Model;

namespace LORNEREX.MQTTSever.Class
{
    public class RequestEntity
    {
        public string SendData { set; get; }
        public string Type { get; set; } = string.Empty;
        public InverterCMD CMD { get; set; }
        public string Reason { get; set; } = string.Empty;
        public bool CareRecive = true;
        public int RetryTime = 3;
        public int timeout = 3000;
        public bool IsBusy = false;
        public OperatorResult operatorResult = new OperatorResult();
    }
}
