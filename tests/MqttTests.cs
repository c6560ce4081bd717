/*
 * Integration tests that drive an IInverter MQTT client against a real in-process MQTTServerHelper
 * broker and an InverterDevice that answers as the controller. MqttFixture saves a short read
 * timeout and starts the broker. It forwards the broker's join and leave events into the client,
 * starts the client, and joins the device, recording every event in queues that the tests inspect.
 * xUnit gives all MqttTests one shared fixture instance, so the broker, client, device and queues
 * persist between tests. Any test that stops the device or swaps the controller must rejoin before
 * it ends, or the next test finds no subscribed session.
 */
using System.Collections.Concurrent;
using LORNEREX.Inverter;
using LORNEREX.Inverter.CMD;
using LORNEREX.Inverter.Model;
using LORNEREX.MQTTSever;
using LORNEREX.MQTTSever.Config;
using LORNEREX.MQTTSever.Log;
using MQTTnet.Diagnostics.Logger;
using LORNEREX.Stubs;
using Xunit;

namespace LORNEREX.Tests
{
    /// <summary>
    /// Joins the broker, the client and the controller stand-in as a host program does.
    /// </summary>
    public class MqttFixture : IAsyncLifetime
    {
        /// <summary>
        /// Serial the InverterDevice connects under, which the broker then reports as the client
        /// ID. Send puts it on every request that names no controller.
        /// </summary>
        public const string SN = "2211096705";
        public MQTTServerHelper Server;
        public IInverter Inverter = new Inverter_MQTT();
        public InverterDevice Device = new InverterDevice(SN);
        /// <summary>
        /// Concurrent queues because event handlers fire on broker and client threads while tests
        /// read them. They are never cleared, so tests compare counts taken before and after an
        /// action rather than absolute contents.
        /// </summary>
        public ConcurrentQueue<string> Info = new ConcurrentQueue<string>(), Logs = new ConcurrentQueue<string>(), Reacts = new ConcurrentQueue<string>();
        public ConcurrentQueue<DevStatus> Changes = new ConcurrentQueue<DevStatus>();
        public ConcurrentQueue<bool> States = new ConcurrentQueue<bool>();
        public ConcurrentQueue<AlarmEntity> Alarms = new ConcurrentQueue<AlarmEntity>();

        public async Task InitializeAsync()
        {
            // A read that nobody answers fails after this wait instead of the default one.
            Assert.True(new TimeOutConfig { DC_ReadMeter = 1500 }.Save());
            // TimeOutConfig is saved before the broker and client are built, so the 1500 ms value
            // is in place before any request goes out.
            Server = new MQTTServerHelper();
            Server.Info += (s, e) => Info.Enqueue(e);
            Server.DevChange += (s, e) => Changes.Enqueue(e);
            // Forwarding DevChange to the client is how it learns which controller joined and
            // subscribes that controller's up topic. Without it, the Rejoin below would wait until
            // WaitFor fails.
            Server.DevChange += Inverter.DevStatusChange;
            Inverter.State += (s, e) => States.Enqueue(e);
            Inverter.Log += (s, e) => Logs.Enqueue(e);
            Inverter.React += (s, e) => Reacts.Enqueue(e);
            Inverter.Alarm += (s, e) => Alarms.Enqueue((AlarmEntity)e);
            // Every handler is attached before anything starts, so the first test can assert on
            // the startup messages and the controller's first join.
            Inverter.Init();
            Assert.True(await Server.Start());
            // A true return from Start is not enough on its own; WaitFor then polls
            // CheckServerState until the broker reports it is running.
            await WaitFor(() => Server.CheckServerState());
            Assert.True(await Inverter.StartAsync());
            // The device is joined through Rejoin, so InitializeAsync finishes only once the
            // client has subscribed the controller's up topic.
            await Rejoin(() => Device.StartAsync());
        }

        /// <summary>
        /// Runs join and waits until the client has subscribed the controller's up topic again.
        /// </summary>
        public async Task Rejoin(Func<Task> join)
        {
            // Subscriptions logged earlier are counted first so that an old line cannot satisfy
            // the wait. For example, with two lines already logged, the wait ends only at the
            // third.
            int subscribed = Logs.Count(l => l == $"订阅主题DCON/{SN}/up");
            await join();
            await WaitFor(() => Logs.Count(l => l == $"订阅主题DCON/{SN}/up") > subscribed);
        }

        /// <summary>
        /// Polls at most 100 times with 100 ms between checks, so it gives up after roughly 10 s.
        /// The final assert checks once more, so a timeout fails the test instead of returning
        /// quietly.
        /// </summary>
        public static async Task WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Teardown runs in reverse order of startup: the device leaves first, then the client
        /// stops, then the broker.
        /// </summary>
        public async Task DisposeAsync()
        {
            await Device.StopAsync();
            await Inverter.StopAsync();
            await Server.Stop();
        }
    }

    /// <summary>
    /// Tests in this class share one fixture and run one after another. Each test leaves the device
    /// joined and the client subscribed for the next one.
    /// </summary>
    public class MqttTests : IClassFixture<MqttFixture>
    {
        readonly MqttFixture f;
        readonly IInverter inverter;
        readonly InverterDevice device;

        public MqttTests(MqttFixture fixture)
        {
            f = fixture;
            inverter = fixture.Inverter;
            device = fixture.Device;
        }

        /// <summary>
        /// Fills in DC_SN only when the caller left it null, so a test can still address another
        /// serial explicitly.
        /// </summary>
        Task<OperatorResult> Send(InverterCMD cmd, OperatorData data = null)
        {
            data ??= new OperatorData();
            data.DC_SN ??= MqttFixture.SN;
            return inverter.SendCMDAsync(cmd, data);
        }

        /// <summary>
        /// MeterIndex is a list, and this helper asks for exactly one meter, by the given index.
        /// </summary>
        static OperatorData Meter(int index)
        {
            var meter = new MeterEntity();
            meter.MeterIndex.Add(index);
            return new OperatorData { meterEntity = meter };
        }

        [Fact]
        public async Task BrokerReportsClientsAndTheControllerJoiningAndLeaving()
        {
            // These messages come from fixture startup, which is why no test clears the Info
            // queue.
            Assert.Contains("MQTT Server启动", f.Info);
            Assert.Contains($"CLient ID: {MqttFixture.SN} 连接", f.Info);
            Assert.Contains(f.Changes, c => c.SN == MqttFixture.SN && c.type == DevType.DCON && c.Status);
            // A second broker cannot take the port, and says so.
            Assert.False(await new MQTTServerHelper().Start());

            // Stopping the device must produce a DevChange with Status false and a disconnect
            // message, and the device is rejoined so later tests still have it.
            await device.StopAsync();
            await MqttFixture.WaitFor(() => f.Changes.Any(c => c.SN == MqttFixture.SN && !c.Status));
            Assert.Contains($"CLient ID: {MqttFixture.SN} 断开", f.Info);
            await f.Rejoin(() => device.StartAsync());

            // Console output is redirected to a StringWriter and then restored, so only the logger
            // output produced in between is captured.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            var logger = new MqttNetEventLogger();
            MqttNetConsoleLogger.ForwardToConsole(logger);
            // Forwarding the same logger twice is deliberate. The Single assertion below requires
            // that the second call does not print each message twice.
            MqttNetConsoleLogger.ForwardToConsole(logger);
            logger.Publish(MqttNetLogLevel.Warning, "test", "broker note", null, null);
            Console.SetOut(console);
            Assert.Single(output.ToString().Split('\n'), l => l.Contains("[test] [Warning]: broker note"));
            Assert.Throws<ArgumentNullException>(() => MqttNetConsoleLogger.ForwardToConsole(null));
        }

        [Fact]
        public async Task ConnectionStopsAndStartsAgain()
        {
            // Before stopping, the client must report a live connection, the fixture's serial as
            // current, and no pending requests.
            Assert.True(await inverter.CheckState());
            Assert.Equal(MqttFixture.SN, await inverter.GetCurrentSN());
            Assert.Empty(inverter.RequestList());

            Assert.True(inverter.Stop());
            // States records each connected or disconnected report, so the last entry tells the
            // current state.
            await MqttFixture.WaitFor(() => f.States.LastOrDefault() == false);
            Assert.False(await inverter.CheckState());
            // The new session subscribes the current controller's up topic again.
            await f.Rejoin(async () => Assert.True(inverter.Start()));
            await MqttFixture.WaitFor(() => f.States.LastOrDefault());
            Assert.True(await inverter.CheckState());
            Assert.True((await Send(InverterCMD.DC_ReadSN)).IsSuccess);
            // React reports each outgoing and incoming message with its JSON body, so both
            // directions of the DC_ReadSN exchange must appear.
            Assert.Contains(f.Reacts, r => r.StartsWith("发送: {\"type\":\"1011\""));
            Assert.Contains(f.Reacts, r => r.StartsWith("收到: {\"type\":\"1011\""));

            // A controller of the other kind takes the place of this one, whose up topic goes.
            int unsubscribed = f.Logs.Count(l => l == $"退订主题DCON/{MqttFixture.SN}/up");
            // Switching to an SCON serial must subscribe its up topic and unsubscribe the DCON one
            // exactly once, as the count before and after shows.
            inverter.DevStatusChange(this, new DevStatus { SN = "S000000001", type = DevType.SCON, Status = true });
            await MqttFixture.WaitFor(() => f.Logs.Contains("订阅主题SCON/S000000001/up"));
            Assert.Equal(unsubscribed + 1, f.Logs.Count(l => l == $"退订主题DCON/{MqttFixture.SN}/up"));
            // Switching back to the fixture's serial resubscribes its up topic, leaving the client
            // as the fixture set it up.
            await f.Rejoin(async () => inverter.DevStatusChange(this, new DevStatus { SN = MqttFixture.SN, type = DevType.DCON, Status = true }));

            // While the broker is away the client retries once a second, and a request queued
            // behind the one in flight goes out once it is back.
            await device.StopAsync();
            // With the device gone, the first read stays unanswered and stays in RequestList. The
            // second request then queues behind it, which makes the count 2.
            var first = Task.Run(() => Send(InverterCMD.DC_ReadMeter, Meter(1)));
            await MqttFixture.WaitFor(() => inverter.RequestList().Count == 1);
            var second = Task.Run(() => Send(InverterCMD.DC_ReadMeterInstance, Meter(2)));
            await MqttFixture.WaitFor(() => inverter.RequestList().Count == 2);
            // Disconnect reports already recorded are counted first, so only drops caused by this
            // broker stop are measured.
            int drops = f.States.Count(s => !s);
            Assert.True(await f.Server.Stop());
            // Stopping the broker ends the request in flight with a failure result rather than
            // leaving it pending.
            Assert.False((await first).IsSuccess);
            await Task.Delay(1500);
            // Over about 1.5 s of broker downtime, retrying once a second gives between 1 and 5
            // new disconnect reports; the range allows for timing.
            Assert.InRange(f.States.Count(s => !s) - drops, 1, 5);
            Assert.True(await f.Server.Start());
            await f.Rejoin(() => device.StartAsync());
            // WhenAny with a 10 s delay bounds the wait, so a queued request that is never sent
            // fails the test instead of hanging it.
            Assert.Same(second, await Task.WhenAny(second, Task.Delay(10000)));
            Assert.True((await second).IsSuccess);
        }

        [Fact]
        public async Task IdentityIsReadAfterItIsWritten()
        {
            // Each write is followed by the matching read, so a read only passes if the device
            // kept what was written.
            Assert.True((await Send(InverterCMD.DC_WriteSN, new OperatorData { DC_SN = "2301000042" })).IsSuccess);
            Assert.Equal("2301000042", (await Send(InverterCMD.DC_ReadSN)).result);
            Assert.True((await Send(InverterCMD.DC_SlaveIDWrite, new OperatorData { DC_SlaveID = 24 })).IsSuccess);
            Assert.Equal(24, (await Send(InverterCMD.DC_SlaveIDRead)).result);

            var info = (ControlInfoEntity)(await Send(InverterCMD.DC_ReadInfo)).result;
            Assert.Equal("2301000042", info.SN);
            Assert.Equal(24, info.SlaveID);
            Assert.Equal("01 02 03", info.SoftVersion);
            Assert.Equal("01 01", info.HardVersion);
            Assert.Equal("RSD-C1", info.devModel);
            Assert.Equal("0105", info.RSDSoftVersion);

            // MC_ReadSN_Index is one-based here, since index 2 returns the SN of Modules[1].
            Assert.Equal(device.Modules[1].SN, (await Send(InverterCMD.MC_ReadSN, new OperatorData { MC_ReadSN_Index = 2 })).result);
            int received = device.Received.Count;
            // This write must fail without any message reaching the device. Waiting 700 ms gives a
            // stray message time to arrive before the Received count is compared.
            Assert.False((await Send(InverterCMD.MC_WrtieSN, new OperatorData { MC_SN = "B00000000009" })).IsSuccess);
            await Task.Delay(700);
            Assert.Equal(received, device.Received.Count);
        }

        [Fact]
        public async Task RecordOf25ModulesIsReadBackInOrder()
        {
            var record = new DeviceEntity { SN = MqttFixture.SN };
            // Module i gets Type 1 or 2 alternately and GroupNum i/5, so the 25 modules fall into
            // groups 0 to 4 of five each.
            for (int i = 0; i < 25; i++)
            {
                record.mCEntities.Add(new MCEntity { SN = $"C00000000{i:D3}", Type = i % 2 + 1, GroupNum = i / 5 });
            }
            Assert.True((await Send(InverterCMD.DC_WriteRecord, new OperatorData { deviceEntity = record })).IsSuccess);

            var read = (DeviceEntity)(await Send(InverterCMD.DC_ReadRecord)).result;
            Assert.Equal(record.mCEntities.Select(m => m.SN), read.mCEntities.Select(m => m.SN));
            Assert.Equal(record.mCEntities.Select(m => m.Type), read.mCEntities.Select(m => m.Type));
            Assert.Equal(record.mCEntities.Select(m => m.GroupNum), read.mCEntities.Select(m => m.GroupNum));
            // The record is read back with per-module index values, and the last of the 25 modules
            // carries index 5.
            Assert.Equal(5, read.mCEntities[24].index);
        }

        [Fact]
        public async Task RunningParametersAreReadAfterTheyAreWritten()
        {
            // The four values differ from one another, so a read that mixed up fields would not
            // pass.
            var dc = new RunningParameterEntity { RelayLevel = 2, HeartBeatInterval = 30, OTAInterval = 60, SameAlarmInterval = 7 };
            Assert.True((await Send(InverterCMD.DC_SetRunningParameter, new OperatorData { runningParameterEntity = dc })).IsSuccess);
            var dcRead = (RunningParameterEntity)(await Send(InverterCMD.DC_ReadRunningParameter)).result;
            Assert.Equal(new[] { 2, 30, 60, 7 }, new[] { dcRead.RelayLevel, dcRead.HeartBeatInterval, dcRead.OTAInterval, dcRead.SameAlarmInterval });

            string sn = device.Modules[0].SN;
            var mc = new MCRunningParameterEntity { SN = sn, RelayLevel = 3, MOSTimeOut = 40, MPPT = 1, InputV = 55, OutputV = 48, InputC = 12, OutputC = 11, Temprature = 90, AlarmScanInterval = 6, reverseCLimits = 44 };
            var set = await Send(InverterCMD.MC_SetRunningParameter, new OperatorData { mCRunningParameterEntity = new List<MCRunningParameterEntity> { mc } });
            // MC_SetRunningParameter reports success per module in a dictionary keyed by SN, not
            // as a single flag.
            Assert.True(((Dictionary<string, bool>)set.result)[sn]);
            var forRead = new OperatorData { mCRunningParameterEntity = new List<MCRunningParameterEntity> { new MCRunningParameterEntity { SN = sn } } };
            var read = ((List<MCRunningParameterEntity>)(await Send(InverterCMD.MC_ReadRunningParameter, forRead)).result)[0];
            Assert.Equal(new[] { 3, 40, 1, 55, 48, 12, 11, 90, 6, 44 }, new[] { read.RelayLevel, read.MOSTimeOut, read.MPPT, read.InputV, read.OutputV, read.InputC, read.OutputC, read.Temprature, read.AlarmScanInterval, read.reverseCLimits });
            // Parameters never written read as the stand-in's defaults.
            Assert.Equal(25, read.MAXInputC);
            // Together with MAXInputC, these values show that an unwritten parameter reads back as
            // a fixed device value rather than zero.
            Assert.Equal(60, read.BuckOutputDutycycle);

            // The special write sends RelayLevel as parameter 09 and MOSTimeOut as parameter 10.
            var special = new MCRunningParameterEntity { SN = sn, RelayLevel = 9, MOSTimeOut = 100 };
            var specialSet = await Send(InverterCMD.MC_SetSpecialRunningParameter, new OperatorData { mCRunningParameterEntity = new List<MCRunningParameterEntity> { special } });
            Assert.True(((Dictionary<string, bool>)specialSet.result)[sn]);
            read = ((List<MCRunningParameterEntity>)(await Send(InverterCMD.MC_ReadRunningParameter, forRead)).result)[0];
            // After the special write, AlarmScanInterval reads 9 and MAXMPPTInputV reads 100, the
            // slots where parameters 09 and 10 come back.
            Assert.Equal(9, read.AlarmScanInterval);
            Assert.Equal(100, read.MAXMPPTInputV);
            // MAXInputC goes out as parameter 18, which the read gives back as oscillatingV.
            Assert.Equal(special.MAXInputC, read.oscillatingV);
        }

        [Fact]
        public async Task DspRegistersAreReadAfterTheyAreWritten()
        {
            // Length 2 starting at Addr 300 covers two registers, and the negative value checks
            // that signed values survive the round trip.
            var write = new DSPEntity { Addr = 300, Length = 2 };
            write.dSPValues.Add(new DSPValue { Recive_value = "17" });
            write.dSPValues.Add(new DSPValue { Recive_value = "-4" });
            Assert.True((await Send(InverterCMD.SC_WriteDSPParameter, new OperatorData { DSPData = write })).IsSuccess);
            var read = (DSPEntity)(await Send(InverterCMD.SC_ReadDSPParameter, new OperatorData { DSPData = new DSPEntity { Addr = 300, Length = 2 } })).result;
            // Read values carry consecutive addresses starting at Addr, each as a string.
            Assert.Equal(new[] { "300", "301" }, read.dSPValues.Select(v => v.addr));
            Assert.Equal(new[] { "17", "-4" }, read.dSPValues.Select(v => v.Recive_value));
        }

        [Fact]
        public async Task ModulePowerShowsInTheMeters()
        {
            // data carries both the module SN for the open and close commands and meter index 1
            // for the reads.
            var first = device.Modules[0];
            var data = Meter(1);
            data.MC_SN = first.SN;
            // While a module is open, its meter reads mos 0 with zero voltage and current.
            Assert.True((await Send(InverterCMD.MC_Open, data)).IsSuccess);
            var meter = (MeterEntity)(await Send(InverterCMD.DC_ReadMeter, data)).result;
            Assert.Equal(first.SN, meter.SN);
            Assert.Equal(0, meter.mos);
            Assert.Equal(0, meter.voltage);
            Assert.Equal(0, meter.current);

            Assert.True((await Send(InverterCMD.MC_Close, data)).IsSuccess);
            meter = (MeterEntity)(await Send(InverterCMD.DC_ReadMeterInstance, data)).result;
            Assert.Equal(1, meter.mos);
            // After closing, readings are the module's raw values divided by 100. For example, V =
            // 4800 would read as 48.00, compared to two decimals. Temperature is T minus 100.
            Assert.Equal(first.V / 100.0, meter.voltage, 2);
            Assert.Equal(first.C / 100.0, meter.current, 2);
            Assert.Equal(first.iV / 100.0, meter.inputV, 2);
            Assert.Equal(first.T - 100, meter.temprature);
            Assert.Equal(first.Q / 100.0, meter.Wh, 2);

            // OpenAll and CloseAll are checked through a second meter, Meter(2), which is not the
            // one addressed above.
            Assert.True((await Send(InverterCMD.MC_OpenAll)).IsSuccess);
            Assert.Equal(0, ((MeterEntity)(await Send(InverterCMD.DC_ReadMeter, Meter(2))).result).voltage);
            Assert.True((await Send(InverterCMD.MC_CloseAll)).IsSuccess);
            Assert.Equal(device.Modules[1].V / 100.0, ((MeterEntity)(await Send(InverterCMD.DC_ReadMeter, Meter(2))).result).voltage, 2);

            // MC_ClearCurrent resets the energy count, so Wh reads 0 afterwards.
            Assert.True((await Send(InverterCMD.MC_ClearCurrent, data)).IsSuccess);
            Assert.Equal(0, ((MeterEntity)(await Send(InverterCMD.DC_ReadMeter, data)).result).Wh);
        }

        [Fact]
        public async Task FirmwareArrivesWhole()
        {
            // The byte cast wraps i*7 into 0 to 255, so i = 40 gives 280 wrapping to 24. The image
            // therefore is not a plain counting sequence.
            var image = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
            var ota = new OTAEntity { OTABytes = image, SoftVersion = new byte[] { 1, 2 }, Target = "DCON" };
            Assert.True((await Send(InverterCMD.OTA, new OperatorData { OTAData = ota })).IsSuccess);
            // The device collects 1002 bytes, two more than the image. Only the first 1000 are
            // compared with the image.
            Assert.Equal(1002, device.Firmware.Count);
            Assert.Equal(image, device.Firmware.Take(1000));
        }

        [Fact]
        public async Task AlarmReportIsRaisedAndAnswered()
        {
            var module = device.Modules[0];
            // Type "0021" replies already in Received are counted first, so only replies to this
            // alarm report are counted.
            int answers = device.Received.Count(m => (string)m["type"] == "0021");
            await device.SendAlarmAsync();
            await MqttFixture.WaitFor(() => f.Alarms.Any(a => a.SN == module.SN));
            var alarm = f.Alarms.Last(a => a.SN == module.SN);
            Assert.Equal(module.ln, alarm.LineID);
            // The alarm lists five entries in this order, with voltages scaled by 1/100 and
            // temperature offset by 100 as in the meter readings.
            Assert.Equal(new[] { Alarmenum.Vin, Alarmenum.Vout, Alarmenum.Iin, Alarmenum.Iout, Alarmenum.T }, alarm.Alarms.Select(a => a.type));
            Assert.Equal(module.iV / 100.0, alarm.Alarms[0].Value, 2);
            Assert.Equal(module.V / 100.0, alarm.Alarms[1].Value, 2);
            Assert.Equal(module.T - 100, alarm.Alarms[4].Value);
            // The alarm time must lie within 10 s of the device clock, which allows for an earlier
            // test having shifted that clock.
            Assert.True(Math.Abs((device.Now - alarm.Alarms[0].time).TotalSeconds) < 10);
            // The client answers the report with five replies, the same count as the alarm entries
            // checked above.
            await MqttFixture.WaitFor(() => device.Received.Count(m => (string)m["type"] == "0021") == answers + 5);

            int cleared = device.ClearedAlarms;
            Assert.True((await Send(InverterCMD.ClearAlarm, new OperatorData { alarmEntity = new AlarmEntity { SN = module.SN } })).IsSuccess);
            Assert.True((await Send(InverterCMD.ClearAllAlarm)).IsSuccess);
            // Clearing one alarm and then all alarms each reach the device once.
            Assert.Equal(cleared + 2, device.ClearedAlarms);
            Assert.True((await Send(InverterCMD.EnableReport, new OperatorData { enable = 0 })).IsSuccess);
            // Disabling reports with enable = 0 shows up on the device as ReportEnable "0000".
            await MqttFixture.WaitFor(() => device.ReportEnable == "0000");
        }

        [Fact]
        public async Task TimeIsSetAndAnswered()
        {
            // Setting the device clock back to 2000 makes a successful sync easy to see:
            // afterwards it must be within 5 s of now.
            device.ClockOffset = new DateTime(2000, 1, 1) - DateTime.Now;
            Assert.True((await Send(InverterCMD.DC_CheckTime)).IsSuccess);
            await MqttFixture.WaitFor(() => Math.Abs((device.Now - DateTime.Now).TotalSeconds) < 5);

            device.ClockOffset = new DateTime(2000, 1, 1) - DateTime.Now;
            // The same check runs again from the device side: the device asks for the time and the
            // client must answer it.
            await device.AskTimeAsync();
            await MqttFixture.WaitFor(() => Math.Abs((device.Now - DateTime.Now).TotalSeconds) < 5);
        }

        [Fact]
        public async Task SignalResetAndMode()
        {
            var rssi = (RssiEntity)(await Send(InverterCMD.SC_DBM)).result;
            Assert.Equal("-45", rssi.rssi_wifi);
            Assert.Equal("-71", rssi.rssi_4G);
            int resets = device.Resets;
            // A reset counts exactly once on the device.
            Assert.True((await Send(InverterCMD.ReSet)).IsSuccess);
            Assert.Equal(resets + 1, device.Resets);
            // SwitchMode with false and with true sets distinct mode codes on the device, and both
            // are checked.
            Assert.True((await Send(InverterCMD.SwitchMode, new OperatorData { mode = false })).IsSuccess);
            Assert.Equal("2222", device.Mode);
            Assert.True((await Send(InverterCMD.SwitchMode, new OperatorData { mode = true })).IsSuccess);
            Assert.Equal("1111", device.Mode);
        }

        [Fact]
        public async Task SynchronousSendAndNoConnection()
        {
            // The synchronous SendCMD must return the same result as the async path, here the
            // device's SlaveID.
            var result = inverter.SendCMD(InverterCMD.DC_SlaveIDRead, new OperatorData { DC_SN = MqttFixture.SN });
            Assert.True(result.IsSuccess);
            Assert.Equal(device.SlaveID, result.result);

            // An Inverter_MQTT that is initialised but never started has no connection. Both send
            // methods return null rather than a failed result.
            IInverter idle = new Inverter_MQTT();
            idle.Init();
            Assert.Null(await idle.SendCMDAsync(InverterCMD.DC_ReadSN, new OperatorData()));
            Assert.Null(idle.SendCMD(InverterCMD.DC_ReadSN, new OperatorData()));
        }

        [Fact]
        public async Task FailedAnswersAndSilenceGiveFailures()
        {
            // Meter 99 and register address 9000 get failure answers from the device, and these
            // come back as failed results rather than timeouts.
            Assert.False((await Send(InverterCMD.DC_ReadMeter, Meter(99))).IsSuccess);
            Assert.False((await Send(InverterCMD.SC_ReadDSPParameter, new OperatorData { DSPData = new DSPEntity { Addr = 9000, Length = 1 } })).IsSuccess);

            await device.StopAsync();
            // The timed request starts only once the broker has reported the device gone, so
            // nobody can answer it.
            await MqttFixture.WaitFor(() => f.Changes.LastOrDefault()?.Status == false);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            var waiting = Task.Run(() => Send(InverterCMD.DC_ReadMeter, Meter(1)));
            // Waiting until the request shows in RequestList confirms it was queued before the
            // timing is checked.
            await MqttFixture.WaitFor(() => inverter.RequestList().Contains("DC_ReadMeter"));
            Assert.False((await waiting).IsSuccess);
            // The wait is the 1500 ms of Config/TimeOutConfig.json, not the default 3000 ms.
            Assert.InRange(clock.ElapsedMilliseconds, 1500, 2900);
            // A timed-out request is removed from RequestList, so later requests do not queue
            // behind it.
            Assert.Empty(inverter.RequestList());
            await f.Rejoin(() => device.StartAsync());
        }
    }
}
