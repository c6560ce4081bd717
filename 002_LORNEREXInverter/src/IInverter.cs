using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LORNEREX.Inverter.CMD;
using LORNEREX.Inverter.Model;
namespace LORNEREX.Inverter
{
    /// <summary>
    /// Connection to a controller. Commands are sent through SendCMD or SendCMDAsync and come back
    /// as an OperatorResult; events report state, replies, logs and alarms.
    /// </summary>
    public interface IInverter
    {
        event EventHandler<bool> State;
        event EventHandler<string> React;
        event EventHandler<string> Log;
        event EventHandler<object> Alarm;
        /// <summary>
        /// Receives device status changes from outside the class.
        /// </summary>
        void DevStatusChange(object sender, DevStatus e);
        void Init();
        void Init(object o);
        void Dispose();
        /// <summary>
        /// 启动Server端监测（或主动发送心跳包）
        /// </summary>
        Boolean Start();
        /// <summary>
        /// 停止Server端监测（或停止主动发送心跳包）
        /// </summary>
        Boolean Stop();

        Task<bool> StartAsync();

        Task<bool> StopAsync();

        /// <summary>
        /// 主动向从机指令，包含心跳、SN获取、软件版本,
        /// </summary>
        /// <param name="CMD"></param>
        /// <param name="SendDataEntity"></param>
        /// <returns></returns>
        OperatorResult SendCMD(InverterCMD CMD, OperatorData SendDataEntity);
        /// <summary>
        /// 添加异步方法
        /// </summary>
        /// <param name="CMD"></param>
        /// <param name="SendDataEntity"></param>
        /// <returns></returns>
        Task<OperatorResult> SendCMDAsync(InverterCMD CMD, OperatorData SendDataEntity);
        /// <summary>
        /// 清除连接请求
        /// </summary>
        /// <returns></returns>
        bool ClearRequest();
        /// <summary>
        /// 返回当前请求队列
        /// </summary>
        /// <returns></returns>
        List<String> RequestList();

        /// <summary>
        /// 判定设备连接状态
        /// </summary>
        Task<Boolean> CheckState();
        /// <summary>
        /// 获取当前设备序列号
        /// </summary>
        /// <returns></returns>
        Task<string>GetCurrentSN();
    }
}
