/*
 * Turns a device's JSON reply into an OperatorResult for the request at the head of RequestQueue,
 * then signals that request's slot in ReqReciveMreEvent so the thread waiting on it can continue.
 * Every handler follows the same path: parse ReciveData, treat "ret" equal to 0 as success,
 * optionally extract a payload into result, store the raw reply in Datas, attach the result to the
 * head request, and call Set on its own fixed event index. The handlers share two pieces of state:
 * the queue head, which is assumed to be the request being answered, and the event array, where
 * each operation owns one index. Every path, including the catch, stores a result and sets the
 * event, so a bad reply is reported as a failure instead of leaving the waiter blocked.
 */
using LORNEREX.CommonHelper;
using LORNEREX.Inverter;
using LORNEREX.Inverter.Model;
using LORNEREX.MQTTSever;
using LORNEREX.MQTTSever.Class;
using MQTTnet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;

namespace LORNEREX.MQTTSever
{
    public partial class MQTTClientHelper
    {
        /// <summary>
        /// Completes a pending OTA packet request on event slot 4. Success needs two things: "ret"
        /// must be 0, and the reply's msg.currPack must echo the packet number that was sent.
        /// </summary>
        private void Deal_OTA(ReciveEntity reciveEntity)
        {
            try
            {

                OperatorResult operatorResult = new OperatorResult();
                JObject jOObject_Recive = JsonConvert.DeserializeObject<JObject>(reciveEntity.ReciveData);
                // The sent packet number is read back from the head request's SendData, so this
                // reply is matched only against that request. If SendData lacks msg.currPack, or
                // the queue head is not JSON-bearing, the code throws and the catch reports
                // failure.
                int currpack = JsonConvert.DeserializeObject<JObject>(JsonHelper.DeepCopyJson(RequestQueue.ToList()[0]).SendData)["msg"]["currPack"].Value<int>();
 

                //判断返回的消息是否正确
                var ret = jOObject_Recive["ret"].Value<int>();
                // Example: the queued request sent currPack 7. A reply of
                // {"ret":0,"msg":{"currPack":7}} succeeds, while ret 0 with currPack 6 counts as
                // failure, so a late reply for an earlier packet cannot confirm the current one.
                var isRightPack = jOObject_Recive["msg"]["currPack"].Value<int>().Equals(currpack);

                if ( ret == 0&&isRightPack)
                {
                    
                    // Datas carries the raw reply text on every path, so callers can inspect the
                    // device's answer even when IsSuccess is false.
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    // The result is attached before Set, so the thread released by the event
                    // already finds it on the request.
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[4].Set();
                }
                else
                {
                    // Either a nonzero ret or a packet-number mismatch lands here. Both look the
                    // same to the caller apart from the raw text in Datas.
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[4].Set();
                }
            }
            catch (Exception ex)
            {
                // The error is logged, but the waiter is still released with a failed result.
                // Without the Set below, the thread waiting on slot 4 would get no signal from
                // this reply.
                ErrorLog.RecordError(ex);
                OperatorResult operatorResult = new OperatorResult();
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[4].Set();
            }

        }
        /// <summary>
        /// Handles the serial-number read reply on event slot 25. On success, result holds the
        /// msg.devSN string.
        /// </summary>
        private void Deal_MC_ReadSN(ReciveEntity reciveEntity)
        {
            try
            {

                OperatorResult operatorResult = new OperatorResult();
                JObject jOObject_Recive = JsonConvert.DeserializeObject<JObject>(reciveEntity.ReciveData);

                //判断返回的消息是否正确
                var ret = jOObject_Recive["ret"].Value<int>();

                if (ret == 0)
                {
                    // devSN is read only after ret is 0. If a successful reply lacks msg, indexing
                    // it throws and the catch turns this into a failure.
                    string sn = jOObject_Recive["msg"]["devSN"].Value<string>();
                    operatorResult.result = sn;
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[25].Set();
                }
                else
                {
                    // Failed reads leave result unset, so callers should check IsSuccess before
                    // using result.
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[25].Set();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                OperatorResult operatorResult = new OperatorResult();
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[25].Set();
            }

        }
        /// <summary>
        /// Handles a write acknowledgement on event slot 13. Only "ret" is checked, and no payload
        /// is extracted.
        /// </summary>
        private void Deal_DC_SlaveIDWrite(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult operatorResult = new OperatorResult();
                JObject jOObject_Recive = JsonConvert.DeserializeObject<JObject>(reciveEntity.ReciveData);

                //判断返回的消息是否正确
                var ret = jOObject_Recive["ret"].Value<int>();

                if (ret == 0)
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[13].Set();
                }
                else
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[13].Set();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                OperatorResult operatorResult = new OperatorResult();
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[13].Set();
            }
        }
        /// <summary>
        /// Handles the serial-number write acknowledgement on event slot 7. The outcome depends
        /// solely on ret being 0.
        /// </summary>
        private void Deal_DC_WriteSN(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult operatorResult = new OperatorResult();
                JObject jOObject_Recive = JsonConvert.DeserializeObject<JObject>(reciveEntity.ReciveData);

                //判断返回的消息是否正确
                var ret = jOObject_Recive["ret"].Value<int>();

                if (ret == 0)
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[7].Set();
                }
                else
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[7].Set();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                OperatorResult operatorResult = new OperatorResult();
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[7].Set();
            }
        }
        /// <summary>
        /// Handles the record write acknowledgement on event slot 15. It follows the same shape as
        /// the other write handlers, with no payload in result.
        /// </summary>
        private void Deal_DC_WriteRecord(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult operatorResult = new OperatorResult();
                JObject jOObject_Recive = JsonConvert.DeserializeObject<JObject>(reciveEntity.ReciveData);

                //判断返回的消息是否正确
                var ret = jOObject_Recive["ret"].Value<int>();

                if (ret == 0)
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[15].Set();
                }
                else
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[15].Set();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                OperatorResult operatorResult = new OperatorResult();
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[15].Set();
            }
        }
        /// <summary>
        /// Handles a record read reply on event slot 16. It builds a DeviceEntity holding the
        /// device serial, the packet counters and one MCEntity per entry of msg.MCList.
        /// </summary>
        private void Deal_DC_ReadRecord(ReciveEntity reciveEntity)
        {
            try
            {

                OperatorResult operatorResult = new OperatorResult();
                JObject jOObject_Recive = JsonConvert.DeserializeObject<JObject>(reciveEntity.ReciveData);

                //判断返回的消息是否正确
                var ret = jOObject_Recive["ret"].Value<int>();

                if (ret == 0)
                {
                    DeviceEntity deviceEntity = new DeviceEntity();
                    // tPacks and currPack are copied as reported. No check is made here that
                    // currPack is within tPacks; that is left to whoever assembles multiple
                    // packets.
                    deviceEntity.SN = jOObject_Recive["msg"]["devSN"].Value<string>();
                    deviceEntity.packnum = jOObject_Recive["msg"]["tPacks"].Value<int>();
                    deviceEntity.currentpacknum = jOObject_Recive["msg"]["currPack"].Value<int>();
                    // If MCList is missing or is not an array, this step throws and the whole read
                    // is reported as failed. Nothing partial is returned.
                    JArray jArray = jOObject_Recive["msg"]["MCList"].Value<JArray>();
                    // Each array entry maps four fields: SN, ln to Type, strN to GroupNum, and
                    // index. An empty MCList yields a DeviceEntity with no added entries but still
                    // counts as success.
                    for (int i = 0; i < jArray.Count; i++)
                    {

                      MCEntity mCEntity = new MCEntity();
                        mCEntity.SN = jArray[i]["SN"].Value<string>();
                        mCEntity.Type= jArray[i]["ln"].Value<int>();
                        mCEntity.GroupNum= jArray[i]["strN"].Value<int>();
                        mCEntity.index= jArray[i]["index"].Value<int>();
                        // Entries are appended in array order. If one entry lacks a field, the
                        // exception discards the whole DeviceEntity, including the entries already
                        // added.
                        deviceEntity.mCEntities.Add(mCEntity);

                    }
                    // result holds the DeviceEntity object, and Datas keeps the raw JSON alongside
                    // it.
                    operatorResult.result= deviceEntity;
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[16].Set();
                }
                else
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[16].Set();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                OperatorResult operatorResult = new OperatorResult();
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[16].Set();
            }
        }
        /// <summary>
        /// Handles the acknowledgement for setting running parameters on event slot 22. Success
        /// depends only on ret.
        /// </summary>
        private void Deal_MC_SetRunningParameter(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult operatorResult = new OperatorResult();
                JObject jOObject_Recive = JsonConvert.DeserializeObject<JObject>(reciveEntity.ReciveData);

                //判断返回的消息是否正确
                var ret = jOObject_Recive["ret"].Value<int>();

                if (ret == 0)
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[22].Set();
                }
                else
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[22].Set();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                OperatorResult operatorResult = new OperatorResult();
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[22].Set();
            }
        }
        /// <summary>
        /// Handles the running-parameter read on event slot 21. It decodes 28 hex-text values from
        /// the first MCList entry into an MCRunningParameterEntity.
        /// </summary>
        private void Deal_MC_ReadRunningParameter(ReciveEntity reciveEntity)
        {
            try
            {

                OperatorResult operatorResult = new OperatorResult();
                JObject jOObject_Recive = JsonConvert.DeserializeObject<JObject>(reciveEntity.ReciveData);

                //判断返回的消息是否正确
                var ret = jOObject_Recive["ret"].Value<int>();

                if (ret == 0)
                {
                    // Parameters are read by position in paramList, not by name, so positions 0
                    // through 27 must follow the device's list order exactly. A reordered list
                    // would silently fill the wrong fields.
                    MCRunningParameterEntity device = new MCRunningParameterEntity();
                    // Each pV is hex text parsed as a single byte. For example, "1A" gives 26 and
                    // "FF" gives 255. A value above FF overflows the byte, and non-hex text fails
                    // to parse; either way the exception ends in the catch as a failed read.
                    device.RelayLevel= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][0]["pV"].Value<string>(), 16);
                    device.MOSTimeOut = (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][1]["pV"].Value<string>(), 16);
                    device.MPPT= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][2]["pV"].Value<string>(), 16);
                    device.InputV= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][3]["pV"].Value<string>(), 16);
                    device.OutputV= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][4]["pV"].Value<string>(), 16);
                    device.InputC= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][5]["pV"].Value<string>(), 16);
                    device.OutputC= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][6]["pV"].Value<string>(), 16);
                    device.Temprature= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][7]["pV"].Value<string>(), 16);
                    device.AlarmScanInterval= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][8]["pV"].Value<string>(), 16);
                    device.MAXInputC= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][9]["pV"].Value<string>(), 16);
                    device.MAXOutputC= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][10]["pV"].Value<string>(), 16);
                    device.ReserveOutputC= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][11]["pV"].Value<string>(), 16);
                    device.MAXMOST= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][12]["pV"].Value<string>(), 16);
                    device.MAXT_1= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][13]["pV"].Value<string>(), 16);
                    device.MAXT_2= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][14]["pV"].Value<string>(), 16);
                    device.MAXMPPTInputV= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][15]["pV"].Value<string>(), 16);
                    device.MINMPPTInputV= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][16]["pV"].Value<string>(), 16);
                    device.MAXMPPTOutputV= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][17]["pV"].Value<string>(), 16);
                    device.MINMPPTOutputV= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][18]["pV"].Value<string>(), 16);
                    device.buckOutputV= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][19]["pV"].Value<string>(), 16);
                    // Position 20 is kept as a hex-formatted string, not an int. Codes 0, 1 and 2
                    // map to "0x00", "0x01" and "0x02", and any other code, such as "05", falls
                    // back to "0x00", so an unknown code reads the same as 0.
                    switch (Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][20]["pV"].Value<string>(), 16))
                    {
                        case 0: device.ModeControlSingle = "0x00";break;
                        case 1: device.ModeControlSingle = "0x01";break;
                        case 2: device.ModeControlSingle = "0x02";break;
                        default: device.ModeControlSingle = "0x00";break;
                    }
                    device.MPPTStartMinC= (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][21]["pV"].Value<string>(), 16);
                    device.oscillatingC = (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][22]["pV"].Value<string>(), 16);
                    device.oscillatingV = (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][23]["pV"].Value<string>(), 16);
                    device.reverseCLimits = (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][24]["pV"].Value<string>(), 16);
                    // Position 25 allows only codes 0 and 1. Any other value, for instance "02",
                    // is stored as "0x00".
                    switch (Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][25]["pV"].Value<string>(), 16))
                    {
                        case 0: device.OscillationDetection = "0x00"; break;
                        case 1: device.OscillationDetection = "0x01"; break;
                        default: device.OscillationDetection = "0x00"; break;
                    }
                    device.MPPTStartMINInputPower = (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][26]["pV"].Value<string>(), 16);
                    // Position 27 is the last one read. A paramList with fewer than 28 items fails
                    // on an index lookup, and the reply is reported as failed rather than partly
                    // filled.
                    device.BuckOutputDutycycle = (int)Convert.ToByte(jOObject_Recive["msg"]["MCList"][0]["paramList"][27]["pV"].Value<string>(), 16);
                    // The decoded entity goes into result, while Datas keeps the original hex
                    // strings in the raw reply.
                    operatorResult.result = device;
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[21].Set();
                }
                else
                {
                    // A nonzero ret skips decoding entirely, so no MCRunningParameterEntity is
                    // produced.
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[21].Set();
                }
            }
            catch (Exception ex)
            {
                // Any parse or lookup failure above ends here. The event is still set, so the
                // caller is released with IsSuccess false.
                ErrorLog.RecordError(ex);
                OperatorResult operatorResult = new OperatorResult();
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[21].Set();
            }
        }
        /// <summary>
        /// Handles the acknowledgement for setting running parameters on event slot 17. It follows
        /// the same ret-only pattern as the other set and write handlers.
        /// </summary>
        private void Deal_DC_SetRunningParameter(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult operatorResult = new OperatorResult();
                JObject jOObject_Recive = JsonConvert.DeserializeObject<JObject>(reciveEntity.ReciveData);

                //判断返回的消息是否正确
                var ret = jOObject_Recive["ret"].Value<int>();

                if (ret == 0)
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    // Slot 17 is distinct from slot 22 used by the other set handler, so replies
                    // for the two operations wake different waiters.
                    ReqReciveMreEvent[17].Set();
                }
                else
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[17].Set();
                }
            }
            catch (Exception ex)
            {
                // As in every handler, the catch logs the error, records a failed result on the
                // queue head and signals the same slot.
                ErrorLog.RecordError(ex);
                OperatorResult operatorResult = new OperatorResult();
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[17].Set();
            }
        }
    }
}
