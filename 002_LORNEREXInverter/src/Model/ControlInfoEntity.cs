/*
 * Models describing a controller: its identity and version details, plus DevStatus, which pairs a
 * serial number and device kind with an on/off state of the kind passed to
 * IInverter.DevStatusChange.
 */
using System;

namespace LORNEREX.Inverter.Model
{
    public class ControlInfoEntity
    {
        public string SN {  get; set; }
        public int SlaveID {  get; set; }
        public string SoftVersion {  get; set; }
        public string HardVersion {  get; set; }
        public string ICCID {  get; set; }
        public string devType {  get; set; }
        public string devModel {  get; set; }
        public string RSDSoftVersion {  get; set; }
    }

    public  enum DevType
    {
        DCON,
        SCON
    }

    public class DevStatus
    {
        public Boolean Status {  get; set; }
        public string SN {  get; set; }
        public DevType type {  get; set; }

    }
}
