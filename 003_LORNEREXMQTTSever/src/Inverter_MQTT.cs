/*
 * Adapts an MQTTClientHelper to the IInverter interface, passing the client's State, Log, React
 * and Alarm events on to this class's own subscribers. Init must run before the start, stop, send,
 * request-list, serial-number and device-status calls, because it creates the client and attaches
 * the relay handlers. The synchronous Start, Stop and SendCMD block on their async versions.
 * DevStatusChange keeps one current device serial number and moves the client's "type/SN/up"
 * subscription to whichever other device comes online.
 */
using LORNEREX.Inverter;
using LORNEREX.Inverter.CMD;
using LORNEREX.Inverter.Model;

namespace LORNEREX.MQTTSever
{
    public class Inverter_MQTT : IInverter
    {
        MQTTClientHelper Client;
        /// <summary>
        /// Add and remove go to a private delegate property, so the relay methods below can
        /// null-check it and invoke it directly.
        /// </summary>
        public event EventHandler<bool> State
        {
            add { _State += value; }
            remove { _State -= value; }
        }

        private EventHandler<bool> _State { get; set; }
        public event EventHandler<string> Log
        {
            add { _Log += value; }
            remove { _Log -= value; }
        }

        private EventHandler<string> _Log { get; set; }
        public event EventHandler<string> React
        {
            add { _React += value; }
            remove { _React -= value; }
        }

        private EventHandler<string> _React { get; set; }
        public event EventHandler<object> Alarm
        {
            add { _Alarm += value; }
            remove { _Alarm -= value; }
        }

        private EventHandler<object> _Alarm { get; set; }

        /// <summary>
        /// Each relay passes the client's event on with the original sender, and does nothing when
        /// no one has subscribed.
        /// </summary>
        private void Client_React(object sender, string e)
        {
            if (_React != null)
            {
                _React(sender, e);
            }
        }

        private void Client_Log(object sender, string e)
        {
            if (_Log != null)
            {
                _Log(sender, e);
            }
        }

        private void Client_State(object sender, bool e)
        {
            if (_State != null)
            {
                _State(sender, e);
            }
        }
        public Inverter_MQTT()
        {

        }

        public void Init()
        {
            // Handlers are attached before Client.Init, so any events raised during initialisation
            // already reach subscribers.
            Client = new MQTTClientHelper();
            Client.State += Client_State;
            Client.Log += Client_Log;
            Client.React += Client_React;
            Client.Alarm += Client_Alarm;
            Client.Init();
        }

        private void Client_Alarm(object sender, object e)
        {
            if (_Alarm != null)
            {
                _Alarm(sender, e);
            }
        }

        public async Task<bool> StartAsync()
        {
            // Task.Run unwraps the lambda's Task<bool>, so the client's start runs on a
            // thread-pool thread and its own result is awaited.
            return await Task.Run(() =>
            {
                return Client.StartAsync();
            });
        }

        public async Task<bool> StopAsync()
        {
            return await Task.Run(() =>
            {
                return Client.StopAsync();
            });
        }

        public async Task<OperatorResult> SendCMDAsync(InverterCMD CMD, OperatorData SendDataEntity)
        {
            return await Client.SendCMDAsync(CMD, SendDataEntity);
        }

        /// <summary>
        /// No request state is held here, so clearing always reports success.
        /// </summary>
        public bool ClearRequest()
        {
            return true;
        }

        public void Init(object o)
        {
            Init();
        }

        public bool Start()
        {
            // Blocks until the async start finishes; a failure surfaces wrapped in an
            // AggregateException.
            return StartAsync().Result;
        }

        public bool Stop()
        {
            return StopAsync().Result;
        }

        public OperatorResult SendCMD(InverterCMD CMD, OperatorData SendDataEntity)
        {
            return SendCMDAsync(CMD, SendDataEntity).Result;
        }

        public List<string> RequestList()
        {
            return Client.RequestList();
        }



        public void Dispose()
        {

        }

        public async Task<bool> CheckState()
        {
            // Returns false before Init, while Client is still null.
            return Client != null && Client.IsConencted;
        }

        public async Task<string> GetCurrentSN() {

            return  Client.CurrentSN;
        }

        public async void DevStatusChange(object sender, DevStatus e)
        {
            // A status for the current device only subscribes or unsubscribes its up topic and
            // leaves CurrentSN unchanged.
            if (e.SN.Equals(Client.CurrentSN))
            {

                if (e.Status)
                {
                    await Client.SubscribeTopics($"{e.type}/{e.SN}/up");
                }
                else
                {
                    await Client.UnSubscribeTopics($"{e.type}/{e.SN}/up");
                }
            }
            else
            {
                // For any other device only an online status matters, and that device becomes the
                // current one; offline reports for it are ignored.
                if (e.Status)
                {
                    // The old topic is built with the old device's type, before it is replaced.
                    if (!string.IsNullOrEmpty(Client.CurrentSN))
                    {
                        await Client.UnSubscribeTopics($"{Client.type}/{Client.CurrentSN}/up");
                    }

                    // Example: with current "A" of type T1, when "B" of type T2 comes online,
                    // "T1/A/up" is unsubscribed, then CurrentSN and type become B and T2, and
                    // "T2/B/up" is subscribed.
                    Client.CurrentSN = e.SN;
                    Client.type = e.type;
                    
                    await Client.SubscribeTopics($"{e.type}/{e.SN}/up");
                }
            }
        }
    }
}
