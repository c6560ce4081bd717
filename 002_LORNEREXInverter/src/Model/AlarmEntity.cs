/*
 * Holds alarm reports: one AlarmEntity per device and line, carrying a list of single readings,
 * each tagged with its Alarmenum kind, value and time.
 */
using System;
using System.Collections.Generic;

namespace LORNEREX.Inverter.Model
{
    public enum Alarmenum
    {
       Vin,Vout,Iin, Iout,T,IReserve
    }

    public class AlarmEntity
    {
        public string SN {  get; set; }
        public int LineID {  get; set; }
        public string AlarmSrc {  get; set; }
        public List<SingleAlarmEntity> Alarms {  get; set; }
    }
    public class SingleAlarmEntity
    {
        public Alarmenum type { get; set; }
        public double Value { get; set; }
        public DateTime time { get; set; }

    }
}
