using System.Collections.Generic;

namespace LORNEREX.Inverter.Model
{
    /// <summary>
    /// Holds one module's readings and state for display and for module commands.
    /// </summary>
    public class MeterEntity
    {
        public string Name {  get; set; }
        public int GroupNum {  get; set; }
        public string SN { get; set; }
        public int type {  get; set; }

        public bool IsSuccess { get;set; } = false;
        public int mos {  get; set; }
        /// <summary>
        /// status starts at 2 and AlarmStatus at 0 until a reading sets them.
        /// </summary>
        public int status {  get; set; }=2;
        public int AlarmStatus {  get;set; } = 0;
        public string softversion {  get; set; }
        public string hardversion {  get; set; }

        public float voltage {  get; set; }
        public float current {  get; set; }
        public float temprature { get; set; }
        public float capacity { get; set; }
        public float Wh {  get; set; }
        public float inputV {  get; set; }
        public float inputC {  get; set; }
        /// <summary>
        /// Raw ushort fields named like the Alarmenum kinds, stored beside the float readings
        /// above.
        /// </summary>
        public ushort Vout {  get; set; }
        public ushort Iout {  get; set; }
        public ushort T {  get; set; }
        public ushort Vin {  get; set; }
        public ushort Iin {  get; set; }
        public string AlarmSrc {  get; set; }

        //反灌组件专用
        public List<int> MeterIndex = new List<int>();
    }
}
