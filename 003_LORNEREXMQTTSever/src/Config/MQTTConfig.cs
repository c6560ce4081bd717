/*
 * Holds the inverter hotspot address and the MQTT broker, Wi-Fi and login settings. DisplayName
 * and Category attributes label and group each setting in a property grid. The constructor points
 * the inherited filePath at Config/MQTTConfig.json.
 */
using LORNEREX.CommonHelper;
using System;
using System.ComponentModel;
using System.IO;

namespace LORNEREX.MQTTSever.Config
{
    public class MQTTConfig : ConfigBase
    {
        [DisplayName("逆变器本身热点IP")]
        [Category("逆变器热点配置")]
        public string InverterIP { set; get; }
        [DisplayName("逆变器本身热点端口")]
        [Category("逆变器热点配置")]
        public int InverterPort { set; get; }
        [DisplayName("逆变器 MQTT Host")]
        [Category("逆变器MQTT配置")]
        public string InverterMQTTWIFIHost { set; get; }
        [DisplayName("逆变器 连接WIFI名称")]
        [Category("逆变器MQTT配置")]
        public string InverterMQTTWIFIName { set; get; }
        [DisplayName("逆变器 连接WIFI密码")]
        [Category("逆变器MQTT配置")]
        public string InverterMQTTWIFIPsw { set; get; }
        [DisplayName("逆变器 MQTT用户名")]
        [Category("逆变器MQTT配置")]
        public string InverterMQTTUserName { set; get; } = "admin";
        [DisplayName("逆变器 MQTT密码")]
        [Category("逆变器MQTT配置")]
        public string InverterMQTTPassWord { set; get; } = "admin";

        public MQTTConfig()
        {
            DicHelper.CreateDic("Config");
            // The path is built from the process working directory, so the JSON file is read and
            // written wherever the process was started from, which is not necessarily beside the
            // executable.
            this.filePath = Path.Combine(Environment.CurrentDirectory, "Config", "MQTTConfig.json");

        }
    }
}
