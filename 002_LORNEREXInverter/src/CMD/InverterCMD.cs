namespace LORNEREX.Inverter.CMD
{
    /// <summary>
    /// Command identifiers. Count is last, so it equals the number of commands before it. Adding or
    /// reordering entries changes the numeric values of every entry that follows.
    /// </summary>
    public enum InverterCMD
    {
        /// <summary>
        /// 主控信息上报
        /// </summary>
        SC_ReportInfo ,
        /// <summary>
        /// 主控信息读取
        /// </summary>
        SC_ReadInfo ,
        /// <summary>
        /// 读取DSP参数
        /// </summary>
        SC_ReadDSPParameter ,
        /// <summary>
        /// 写入DSP参数
        /// </summary>
        SC_WriteDSPParameter ,
        /// <summary>
        /// 主控OTA固件更新
        /// </summary>
        OTA ,
        /// <summary>
        /// 主动获取逆变器信号强度信息
        /// </summary>
        SC_DBM ,
        /// <summary>
        /// 单机读取主机SN
        /// </summary>
        DC_ReadSN,
        /// <summary>
        /// 单机写入主机SN
        /// </summary>
        DC_WriteSN,
        /// <summary>
        /// 主机校时
        /// </summary>
        DC_CheckTime,
        /// <summary>
        /// 主机扫描子机数量
        /// </summary>
        DC_CountDevice,
        /// <summary>
        /// 主机读取参数（版本号等）
        /// </summary>
        DC_ReadInfo,
        /// <summary>
        /// 主机读取组件参数（电压电流温度）
        /// </summary>
        DC_ReadMeter,
        /// <summary>
        /// 主机单独读取组件信息（单个组件rssi显示）
        /// </summary>
        DC_ReadMeterInstance,
        /// <summary>
        /// 主机修改从机编号
        /// </summary>
        DC_SlaveIDWrite,
        /// <summary>
        /// 主机单独读取组件编号（指定SN）
        /// </summary>
        DC_SlaveIDRead,
        /// <summary>
        /// 主机离线记录写
        /// </summary>
        DC_WriteRecord,
        /// <summary>
        /// 主机离线记录读
        /// </summary>
        DC_ReadRecord,
        /// <summary>
        /// 主机批量写参数（反灌组件等）
        /// </summary>
        DC_SetRunningParameter,
        /// <summary>
        /// 主机批量读参数
        /// </summary>
        DC_ReadRunningParameter,
        /// <summary>
        /// 主机批量写硬件版本
        /// </summary>
        DC_SetHardVersion,
        /// <summary>
        /// 组件批量写硬件版本
        /// </summary>
        MC_SetHardVerison,
        /// <summary>
        /// 组件批量读参数
        /// </summary>
        MC_ReadRunningParameter,
        /// <summary>
        /// 组件批量写参数
        /// </summary>
        MC_SetRunningParameter,
        /// <summary>
        /// 单个组件独立写参数
        /// </summary>
        MC_SetSpecialRunningParameter,
        /// <summary>
        ///  组件写SN
        /// </summary>
        MC_WrtieSN,
        /// <summary>
        /// 组件读SN
        /// </summary>
        MC_ReadSN,
        /// <summary>
        /// 组件电流清零
        /// </summary>
        MC_ClearCurrent,
        /// <summary>
        /// 组件断电（反灌输出）
        /// </summary>
        MC_Open,
        /// <summary>
        /// 主机全部组件断电
        /// </summary>
        MC_OpenAll,
        /// <summary>
        /// 主机全部组件供电
        /// </summary>
        MC_Close,
        /// <summary>
        /// 组件供电
        /// </summary>
        MC_CloseAll,
        /// <summary>
        /// 主机校时召测
        /// </summary>
        Reverse_CheckTime,
        /// <summary>
        /// 主机召测组件
        /// </summary>
        Reverse_ReadMeter,
        /// <summary>
        /// 告警上报
        /// </summary>
        AlarmReport,
        /// <summary>
        /// 清除告警
        /// </summary>
        ClearAlarm,
        /// <summary>
        /// 清除某个组的全部告警
        /// </summary>
        ClearAllAlarm,
        /// <summary>
        /// 告警使能
        /// </summary>
        EnableReport,
        /// <summary>
        /// 重启
        /// </summary>
        ReSet,
        /// <summary>
        /// 心跳包
        /// </summary>
        heartbeat,
        /// <summary>
        /// 工作模式切换
        /// </summary>
        SwitchMode,

        /// <summary>
        /// Not a command; it holds the number of entries above it.
        /// </summary>
        Count
    }

}
