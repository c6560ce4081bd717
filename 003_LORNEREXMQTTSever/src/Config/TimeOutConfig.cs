/*
 * Holds one timeout value per inverter operation, named after InverterCMD members. Most default to
 * 3000, several to 4000, and MC_SetSpecialRunningParameter to 6000. The constructor points the
 * inherited filePath at Config/TimeOutConfig.json.
 */
using LORNEREX.CommonHelper;
using System;
using System.IO;

namespace LORNEREX.MQTTSever.Config
{
    public class TimeOutConfig : ConfigBase
    {
        public int DC_ReadSN = 3000;
        public int DC_WriteSN = 3000;
        public int DC_SlaveIDWrite = 3000;
        public int OTA = 3000;
        public int MC_ReadSN = 3000;
        public int MC_WriteSN = 3000;
        public int SC_ReadDSPParameter = 3000;
        public int SC_DBM { get; set; } = 4000;
        public int SC_WriteDSPParameter = 3000;
        public int DC_CheckTime = 3000;
        public int MC_ClearCurrent = 3000;
        public int MC_Open = 3000;
        public int MC_Close = 3000;
        public int DC_ReadMeter = 3000;
        public int DC_ReadMeterInstance = 3000;
        public int DC_ReadInfo = 3000;
        public int DC_ReadRunningParameter = 3000;
        public int MC_ReadRunningParameter = 3000;
        public int DC_ReadRecord = 3000;
        public int DC_WriteRecord = 3000;
        public int MC_SetRunningParameter = 3000;
        public int DC_SetRunningParameter = 3000;
        public int DC_SlaveIDRead = 3000;
        public int MC_OpenAll = 3000;
        public int EnableReport = 3000;
        internal int ClearAlarm = 4000;
        public int ReSet { get; set; } = 4000;
        public int SwitchMode { get; set; } = 4000;
        public int ClearAllAlarm { get; set; } = 4000;
        internal int MC_SetSpecialRunningParameter = 6000;
        public TimeOutConfig()
        {
            DicHelper.CreateDic("Config");
            // As in MQTTConfig, the path follows the working directory rather than the
            // executable's folder.
            this.filePath = Path.Combine(Environment.CurrentDirectory, "Config", "TimeOutConfig.json");

        }
    }
}
