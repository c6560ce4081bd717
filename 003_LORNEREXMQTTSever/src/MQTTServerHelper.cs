/*
 * Hosts an in-process MQTT broker on MQTTnet's default endpoint and exposes State, Info and
 * DevChange events to the host. The constructor builds the server and wires all its handlers, so
 * Start and Stop only start or stop it and report success as a bool. A subscription to a topic
 * containing "down" records that device's SN and type in shared fields. A later disconnect by a
 * client whose ID equals that SN is reported as the device going offline. Only the most recently
 * joined device is tracked.
 */
using LORNEREX.CommonHelper;
using LORNEREX.Inverter;
using LORNEREX.Inverter.Model;
using LORNEREX.MQTTSever.Log;
using MQTTnet;
using MQTTnet.Diagnostics.Logger;
using MQTTnet.Server;
using System;
using System.Threading.Tasks;

namespace LORNEREX.MQTTSever
{
    public class MQTTServerHelper
    {
        MqttServer Server;
        private LogWriter ErrorLog = new LogWriter("MQTTServer_Error");
        private LogWriter InfoLog = new LogWriter("MQTTServer_Info");
        /// <summary>
        /// Only the latest joined device is held. A second device joining overwrites this, so a
        /// later disconnect of the first device no longer raises an offline DevChange.
        /// </summary>
        private string currentSN = string.Empty;
        private DevType DevType;


        /// <summary>
        /// Each event keeps its handlers in a private delegate property that the add and remove
        /// accessors combine into; the handlers below raise events by invoking these properties
        /// directly.
        /// </summary>
        private EventHandler<bool> _State { get; set; }
        public event EventHandler<bool> State
        {
            add { this._State = (EventHandler<bool>)Delegate.Combine(this._State, value); }
            remove { this._State = (EventHandler<bool>)Delegate.Remove(this._State, value); }
        }

        private EventHandler<string> _Info { get; set; }
        public event EventHandler<string> Info
        {
            add { this._Info = (EventHandler<string>)Delegate.Combine(this._Info, value); }
            remove { this._Info = (EventHandler<string>)Delegate.Remove(this._Info, value); }
        }
        private EventHandler<DevStatus> _DevChange { get; set; }
        public event EventHandler<DevStatus> DevChange
        {
            add { this._DevChange = (EventHandler<DevStatus>)Delegate.Combine(this._DevChange, value); }
            remove { this._DevChange = (EventHandler<DevStatus>)Delegate.Remove(this._DevChange, value); }
        }

        public MQTTServerHelper()
        {
            var logger = new MqttNetEventLogger();
            // Console forwarding is attached before the factory is built from this logger, so
            // MQTTnet's own log messages reach the console from construction on.
            MqttNetConsoleLogger.ForwardToConsole(logger);
            var mqttFactory = new MqttServerFactory(logger);

            // WithDefaultEndpoint enables MQTTnet's plain TCP listener, which uses the standard
            // MQTT port 1883 unless set otherwise.
            var mqttServerOptions = new MqttServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithKeepAlive()
                .Build();
            Server = mqttFactory.CreateMqttServer(mqttServerOptions);
            // All handlers are wired before any Start call, so the started notification from the
            // first Start already reaches Server_StartedAsync.
            Server.ApplicationMessageEnqueuedOrDroppedAsync += Server_ApplicationMessageEnqueuedOrDroppedAsync;
            Server.QueuedApplicationMessageOverwrittenAsync += Server_QueuedApplicationMessageOverwrittenAsync;
            Server.ApplicationMessageNotConsumedAsync += Server_ApplicationMessageNotConsumedAsync;
            Server.ClientConnectedAsync += Server_ClientConnectedAsync;
            Server.ClientDisconnectedAsync += Server_ClientDisconnectedAsync;
            Server.ClientSubscribedTopicAsync += Server_ClientSubscribedTopicAsync;
            Server.ClientUnsubscribedTopicAsync += Server_ClientUnsubscribedTopicAsync;
            Server.StartedAsync += Server_StartedAsync;
            Server.StoppedAsync += Server_StoppedAsync;
        }

        public async Task<bool> Start()
        {
            try
            {
                // Awaited, so a failure while starting, such as a port already taken, is caught
                // here and gives false.
                await Server.StartAsync();
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return false;
            }
        }

        public async Task<bool> Stop()
        {
            try
            {
                // As in Start, any error is logged and reported as false rather than thrown to the
                // caller.
                await Server.StopAsync();
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return false;
            }
        }

        private async Task Server_StoppedAsync(EventArgs arg)
        {
            _Info?.Invoke(this, $"MQTT Server停止");
        }

        private async Task Server_StartedAsync(EventArgs arg)
        {
            _Info?.Invoke(this, $"MQTT Server启动");
        }

        private async Task Server_ClientUnsubscribedTopicAsync(ClientUnsubscribedTopicEventArgs arg)
        {
            _Info?.Invoke(this, $"CLient ID: {arg.ClientId} 退订主题 {arg.TopicFilter}");
        }

        private async Task Server_ClientSubscribedTopicAsync(ClientSubscribedTopicEventArgs arg)
        {
            try
            {
                _Info?.Invoke(this, $"CLient ID: {arg.ClientId} 订阅主题 {arg.TopicFilter}");
                // Only topics containing "down" mark a device join; the form is expected as
                // kind/SN/..., and a topic without a second segment throws and is logged below.
                if (arg.TopicFilter.Topic.Contains("down"))
                {
                    var sn = arg.TopicFilter.Topic.Split('/')[1];
                    currentSN = sn;
                    // Any first segment other than DCON counts as SCON; for example, a
                    // subscription to "ABC/123/down" reports SN 123 as SCON and online.
                    DevType = arg.TopicFilter.Topic.Split('/')[0].Equals("DCON") ? DevType.DCON : DevType.SCON;
                    if (_DevChange != null)
                        _DevChange.Invoke(this, new DevStatus { SN = currentSN, type = DevType, Status = true });
                }
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
            }
        }

        /// <summary>
        /// Info is raised for every disconnect. The offline DevStatus leaves type unset, so it
        /// carries DevType's default value rather than the type recorded on join. currentSN is not
        /// cleared afterwards.
        /// </summary>
        private async Task Server_ClientDisconnectedAsync(ClientDisconnectedEventArgs arg)
        {
            _Info?.Invoke(this, $"CLient ID: {arg.ClientId} 断开");
            // Offline is reported only when the client ID equals the last joined SN, so devices
            // must connect with their SN as client ID.
            if (arg.ClientId.Equals(currentSN)) _DevChange?.Invoke(this, new DevStatus { SN = currentSN, Status = false });
        }

        private async Task Server_ClientConnectedAsync(ClientConnectedEventArgs arg)
        {
            _Info?.Invoke(this, $"CLient ID: {arg.ClientId} 连接");
        }

        private async Task Server_ApplicationMessageNotConsumedAsync(ApplicationMessageNotConsumedEventArgs arg)
        {
        }

        private async Task Server_QueuedApplicationMessageOverwrittenAsync(QueueMessageOverwrittenEventArgs arg)
        {
        }

        private async Task Server_ApplicationMessageEnqueuedOrDroppedAsync(ApplicationMessageEnqueuedEventArgs arg)
        {
        }


        public bool CheckServerState()
        {
            // Reflects the broker's own state.
            return Server.IsStarted;
        }
    }
}
