/*
 * Parameter models for device tuning: signal strengths as text, controller timing settings and
 * per-module limits. MCRunningParameterEntity starts with default limits and with option lists
 * whose first entries match the default selections, so a new instance is already in a valid,
 * bindable state.
 */
namespace LORNEREX.Inverter.Model
{
    public class RssiEntity
    {

        public string rssi_wifi { get; set; }
        public string rssi_4G { get; set; }
    }

    public class RunningParameterEntity
    {
        public string SN {  get; set; }
        public int RelayLevel {  get; set; }
        public int OTAInterval {  get; set; }
        public int HeartBeatInterval {  get; set; }
        public int SameAlarmInterval {  get; set; }
    }
    public class MCRunningParameterEntity
    {
        public string SN {  get; set; }
        public int GroupNum {  get; set; }
        public int RelayLevel {  get; set; }
        public int MOSTimeOut {  get; set; }
        public int MPPT {  get; set; }
        public int InputV { get; set; }
        public int OutputV { get; set; }
        public int InputC {  get; set; }
        public int OutputC {  get; set; }
        public int Temprature {  get; set; }
        public int AlarmScanInterval {  get; set; }

        /// <summary>
        /// Defaults to true, so an entry counts as successful unless something clears it.
        /// </summary>
        public bool IsSuccess { get; set ; } = true;
        public int MAXInputC { get;set; } = 25;
        public int MAXOutputC { get; set ; } = 25;
        public int ReserveOutputC { get; set ; } = 1;
        public int MAXMOST { get; set; } = 120;
        public int MAXT_1 { get; set; } = 120;
        public int MAXT_2 { get; set; } = 120;
        public int MAXMPPTInputV { get; set; } = 120;
        public int MINMPPTInputV { get; set; } = 20;
        public int MAXMPPTOutputV { get; set; } = 80;
        public int MINMPPTOutputV { get; set; } = 0;
        public int buckOutputV { get; set; } = 80;

        public int MPPTStartMinC {  get; set; } = 30;

        /// <summary>
        /// The default "无" is the first entry of ModeControlSingleList, so the selection always
        /// starts as one of the listed options.
        /// </summary>
        public string ModeControlSingle {  get; set; } = "无";
        /// <summary>
        /// ObservableCollection raises change notifications, and each instance gets its own list.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> ModeControlSingleList { get; set; } = new() { "无", "强制旁路", "强制直通" };

        public int oscillatingC {  get; set; } = 50;
        public int oscillatingV {  get; set; } = 5;
        public int reverseCLimits {  get; set; } = 50;

        /// <summary>
        /// The default "关闭" matches the first entry of OscillationDetectionList.
        /// </summary>
        public string OscillationDetection { get; set; } = "关闭";
        public System.Collections.ObjectModel.ObservableCollection<string> OscillationDetectionList { get; set; } = new() { "关闭", "开启" };

        public int MPPTStartMINInputPower {  get; set; } = 30;//新增参数11.10
        public int BuckOutputDutycycle {  get; set; } = 60;//新增参数11.26
    }
}
