// Stand-in for the inverter controller hardware. It joins the MQTT broker with its SN as client ID,
// takes the JSON commands on DCON/<SN>/down and answers them on DCON/<SN>/up from its own state.
// Run it as
//   dotnet run --project stubs/InverterDevice -- <SN> [host] [port]
// and type "alarm" for an alarm report of its first module or "time" to ask for the time.
using MQTTnet;
using Newtonsoft.Json.Linq;

namespace LORNEREX.Stubs
{
    public class InverterDevice
    {
        public class Module
        {
            public string SN;
            public int ln = 1, strN, index;
            public bool On = true;
            public int V, C = 850, iV = 3600, iC = 800, T = 125, P = 272, Q = 123456;
            public Dictionary<string, string> Params = new Dictionary<string, string>();
        }

        // Module parameters 01 to 1C before any write.
        static readonly byte[] ModuleDefaults = { 1, 30, 1, 60, 40, 10, 10, 85, 5, 25, 25, 1, 120, 120, 120, 120, 20, 80, 0, 80, 0, 30, 50, 5, 50, 0, 30, 60 };

        public readonly string SN;
        public string DevSN, Mode = "1111", ReportEnable = "1111";
        public int SlaveID = 1, Resets, ClearedAlarms;
        public List<Module> Modules = new List<Module>();
        public Dictionary<string, string> ControllerParams = new Dictionary<string, string> { ["01"] = "01", ["02"] = "1E", ["03"] = "3C", ["04"] = "05" };
        public Dictionary<int, string> Registers = new Dictionary<int, string>();
        public List<byte> Firmware = new List<byte>();
        public List<JObject> Received = new List<JObject>();
        // The controller's clock runs from 2000-01-01 until it is told the time.
        public TimeSpan ClockOffset = new DateTime(2000, 1, 1) - DateTime.Now;
        public DateTime Now => DateTime.Now + ClockOffset;

        readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();
        readonly MqttClientOptions options;

        public InverterDevice(string sn, string host = "127.0.0.1", int port = 1883)
        {
            SN = DevSN = sn;
            options = new MqttClientOptionsBuilder().WithTcpServer(host, port).WithClientId(sn).Build();
            for (int i = 1; i <= 2; i++)
            {
                Modules.Add(new Module { SN = $"B0000000000{i}", index = i, V = 3200 + i });
            }
            client.ApplicationMessageReceivedAsync += e => Receive(e.ApplicationMessage.ConvertPayloadToString());
        }

        public static async Task Main(string[] args)
        {
            var device = new InverterDevice(args[0], args.Length > 1 ? args[1] : "127.0.0.1", args.Length > 2 ? int.Parse(args[2]) : 1883);
            await device.StartAsync();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "alarm") await device.SendAlarmAsync();
                if (line.Trim() == "time") await device.AskTimeAsync();
            }
            await device.StopAsync();
        }

        /// <summary>
        /// Connects, retrying each second until the broker is up, and subscribes the down topic.
        /// </summary>
        public async Task StartAsync()
        {
            while (true)
            {
                try
                {
                    await client.ConnectAsync(options);
                    break;
                }
                catch (Exception)
                {
                    await Task.Delay(1000);
                }
            }
            await client.SubscribeAsync($"DCON/{SN}/down");
            Console.WriteLine($"Controller {SN} listens on DCON/{SN}/down");
        }

        public Task StopAsync()
        {
            return client.DisconnectAsync();
        }

        public Task Publish(JObject message)
        {
            Console.WriteLine($"-> {message.ToString(Newtonsoft.Json.Formatting.None)}");
            return client.PublishStringAsync($"DCON/{SN}/up", message.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>
        /// Reports an alarm for each of the first module's quantities Vin, Vout, Iin, Iout and T.
        /// </summary>
        public Task SendAlarmAsync()
        {
            var alarms = new JArray();
            if (Modules.Count > 0)
            {
                var m = Modules[0];
                int[] values = { m.iV, m.V, m.iC, m.C, m.T };
                for (int i = 0; i < values.Length; i++)
                {
                    alarms.Add(new JObject { ["alarmSrc"] = "MCON", ["SN"] = m.SN, ["ln"] = m.ln, ["pT"] = $"0{i + 1}", ["pV"] = values[i].ToString("X4"), ["tm"] = Now.ToString("yyyy-MM-ddTHH:mm:ss") });
                }
            }
            return Publish(new JObject { ["type"] = "0020", ["seq"] = 1, ["dev"] = 1, ["msg"] = new JObject { ["alarmList"] = alarms } });
        }

        public Task AskTimeAsync()
        {
            return Publish(new JObject { ["type"] = "0001", ["seq"] = 1, ["dev"] = 1, ["msg"] = new JObject() });
        }

        async Task Receive(string text)
        {
            Console.WriteLine($"<- {text}");
            var request = JObject.Parse(text);
            JObject reply;
            lock (this)
            {
                Received.Add(request);
                reply = Answer((string)request["type"], (JObject)request["msg"]);
            }
            if (reply != null)
            {
                var ret = reply["ret"] ?? 0;
                reply.Remove("ret");
                await Publish(new JObject { ["type"] = request["type"], ["seq"] = request["seq"], ["dev"] = request["dev"], ["ret"] = ret, ["msg"] = reply });
            }
        }

        Module ByIndex(JObject msg)
        {
            int index = (int)(msg["indexList"]?[0]?["index"] ?? msg["index"]);
            return index >= 1 && index <= Modules.Count ? Modules[index - 1] : null;
        }

        Module BySN(string sn)
        {
            return Modules.FirstOrDefault(m => m.SN == sn);
        }

        static JObject Fail()
        {
            return new JObject { ["ret"] = 1 };
        }

        /// <summary>
        /// The msg of the answer to one request, with "ret" 1 where it fails; null for the
        /// messages that take no answer.
        /// </summary>
        JObject Answer(string type, JObject msg)
        {
            switch (type)
            {
                case "0001":
                    ClockOffset = new DateTime((int)msg["Y"], (int)msg["M"], (int)msg["D"], (int)msg["h"], (int)msg["m"], (int)msg["s"]) - DateTime.Now;
                    return null;
                case "0021":
                    return null;
                case "101E":
                    ReportEnable = (string)msg["data"];
                    return null;
                case "0010":
                    return new JObject { ["devSN"] = DevSN, ["slaveID"] = SlaveID, ["sv"] = "010203", ["hv"] = "0101", ["devType"] = "DCON", ["devModel"] = "RSD-C1", ["plcsv"] = "0105" };
                case "1011":
                    return new JObject { ["devSN"] = DevSN };
                case "1013":
                    DevSN = (string)msg["devSN"];
                    return new JObject();
                case "1017":
                    return new JObject { ["slaveID"] = SlaveID.ToString("X4") };
                case "000A":
                    SlaveID = Convert.ToInt32((string)msg["slaveID"], 16);
                    return new JObject();
                case "000E":
                    if ((int)msg["currPack"] == 1) Modules.Clear();
                    foreach (var mc in msg["MCList"])
                    {
                        Modules.Add(new Module { SN = (string)mc["SN"], ln = (int)mc["ln"], strN = (int)mc["strN"], index = (int)mc["index"], V = 3200 + Modules.Count + 1 });
                    }
                    return new JObject();
                case "000C":
                    {
                        int pack = (int)msg["currPack"];
                        var list = new JArray(Modules.Skip((pack - 1) * 10).Take(10).Select(m => new JObject { ["SN"] = m.SN, ["ln"] = m.ln, ["strN"] = m.strN, ["index"] = m.index }));
                        return new JObject { ["devSN"] = DevSN, ["tPacks"] = Math.Max(1, (Modules.Count + 9) / 10), ["currPack"] = pack, ["MCList"] = list };
                    }
                case "1015":
                    {
                        var m = ByIndex(msg);
                        return m == null ? Fail() : new JObject { ["devSN"] = m.SN };
                    }
                case "0004":
                case "0006":
                    {
                        var m = ByIndex(msg);
                        if (m == null) return Fail();
                        var meter = new JObject { ["MCSN"] = m.SN, ["ln"] = m.ln, ["mos"] = m.On ? "ff00" : "0000", ["sv"] = "0102", ["hv"] = "0101", ["V"] = (m.On ? m.V : 0).ToString("X4"), ["C"] = (m.On ? m.C : 0).ToString("X4"), ["iV"] = m.iV.ToString("X4"), ["iC"] = m.iC.ToString("X4"), ["T"] = m.T.ToString("X4"), ["P"] = m.P.ToString("X4"), ["Q"] = m.Q.ToString("X8") };
                        return new JObject { ["devSN"] = DevSN, ["meterList"] = new JArray(meter) };
                    }
                case "0008":
                    {
                        var targets = msg["MCSN"] == null ? Modules : Modules.Where(m => m.SN == (string)msg["MCSN"]).ToList();
                        if (targets.Count == 0) return Fail();
                        targets.ForEach(m => m.On = (string)msg["data"] == "ff00");
                        return (JObject)msg.DeepClone();
                    }
                case "0009":
                    {
                        var m = BySN((string)msg["MCSN"]);
                        if (m == null) return Fail();
                        m.Q = 0;
                        return new JObject();
                    }
                case "0014":
                    foreach (var p in msg["paramList"]) ControllerParams[(string)p["pT"]] = (string)p["pV"];
                    return new JObject();
                case "0012":
                    return new JObject { ["devSN"] = DevSN, ["paramList"] = new JArray(msg["paramList"].Select(p => new JObject { ["pT"] = p["pT"], ["pV"] = ControllerParams.GetValueOrDefault((string)p["pT"], "00") })) };
                case "0018":
                case "0016":
                    {
                        var m = BySN((string)msg["MCList"][0]["MCSN"]);
                        if (m == null) return Fail();
                        var list = new JArray();
                        foreach (var p in msg["MCList"][0]["paramList"])
                        {
                            string pT = (string)p["pT"];
                            if (type == "0018") m.Params[pT] = (string)p["pV"];
                            int i = Convert.ToInt32(pT, 16) - 1;
                            list.Add(new JObject { ["pT"] = pT, ["pV"] = m.Params.GetValueOrDefault(pT, i < ModuleDefaults.Length ? ModuleDefaults[i].ToString("X2") : "00") });
                        }
                        return new JObject { ["devSN"] = DevSN, ["MCList"] = new JArray(new JObject { ["MCSN"] = m.SN, ["paramList"] = list }) };
                    }
                case "2004":
                    {
                        int addr = int.Parse((string)msg["regAddr"]);
                        var values = msg["valList"].ToList();
                        for (int i = 0; i < values.Count; i++) Registers[addr + i] = (string)values[i];
                        return new JObject();
                    }
                case "2002":
                    {
                        int addr = int.Parse((string)msg["regAddr"]), len = (int)msg["regLen"];
                        if (Enumerable.Range(addr, len).Any(a => !Registers.ContainsKey(a))) return Fail();
                        return new JObject { ["regAddr"] = addr.ToString(), ["regLen"] = len, ["valList"] = new JArray(Enumerable.Range(addr, len).Select(a => Registers[a])) };
                    }
                case "001A":
                    {
                        int pack = (int)msg["currPack"];
                        if (pack == 1) Firmware.Clear();
                        Firmware.AddRange(Convert.FromBase64String((string)msg["data"]));
                        bool whole = pack < (int)msg["tPacks"] || Firmware.Count == (int)msg["fSize"];
                        return new JObject { ["ret"] = whole ? 0 : 1, ["currPack"] = pack };
                    }
                case "001C":
                    return new JObject { ["rssi_wifi"] = "-45", ["rssi_4G"] = "-71" };
                case "001E":
                    Resets++;
                    return new JObject();
                case "1019":
                    Mode = (string)msg["devMode"];
                    return new JObject();
                case "0022":
                case "0024":
                    ClearedAlarms++;
                    return new JObject();
                default:
                    return Fail();
            }
        }
    }
}
