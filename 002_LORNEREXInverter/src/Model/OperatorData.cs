using LORNEREX.Inverter.CMD;
using System;
using System.Collections.Generic;

namespace LORNEREX.Inverter.Model
{
    /// <summary>
    /// 向逆变器传输的数据的实体类 请求实体类
    /// </summary>
    public class OperatorData
    {
        /// <summary>
        /// 主控的序列号
        /// </summary>
        public String DC_SN {  get; set; }
        /// <summary>
        /// 组件的序列号
        /// </summary>
        public String MC_SN { get; set; }
        /// <summary>
        /// 组件的SlaveID
        /// </summary>
        public int DC_SlaveID { get; set; } = 0;
        /// <summary>
        /// 组件的Index
        /// </summary>
        public int MC_ReadSN_Index {  get; set; } = 0;
        /// <summary>
        /// 组件的硬件版本
        /// </summary>
        public List<byte> RSD_HardVersion {  get;set; }
        /// <summary>
        /// OTA的实体类
        /// </summary>
        public OTAEntity OTAData { get;set; }
        /// <summary>
        /// DSP修改的实体类
        /// </summary>
        public DSPEntity DSPData {  get;set; }
        /// <summary>
        /// 反灌组件的实体类
        /// </summary>
        public MeterEntity meterEntity { get;set; }
        /// <summary>
        /// 主控运行参数的实体类
        /// </summary>
        public RunningParameterEntity runningParameterEntity { get;set; }
        /// <summary>
        /// 组件运行参数的实体类
        /// </summary>
        public List<MCRunningParameterEntity> mCRunningParameterEntity {  get; set; }
        /// <summary>
        /// 开启定制指令的实体类
        /// </summary>
        public int enable {  get; set; }
        /// <summary>
        /// 工作模式
        /// </summary>
        public bool mode {  get; set; }
        /// <summary>
        /// 主控编号修改的实体类
        /// </summary>
        public DeviceEntity deviceEntity {  get; set; }
        /// <summary>
        /// 告警屏蔽的实体类
        /// </summary>
        public AlarmEntity alarmEntity {  get;set; }

    }
}
