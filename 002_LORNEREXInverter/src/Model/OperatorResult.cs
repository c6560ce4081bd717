/*
 * Carries the outcome of a command sent through IInverter, built through static factories. Failure
 * factories null Datas and set Reason from an exception message, a given string or empty. Success
 * factories that take a payload store it in result, not Datas. Only the overloads taking an
 * InverterCMD set CMD.
 */
using LORNEREX.Inverter.CMD;
using System;

namespace LORNEREX.Inverter.Model
{
    public class OperatorResult
    {
        /// <summary>
        /// 指令发送是否成功 发送指令抛出异常则说明发送失败
        /// </summary>
        public Boolean IsSuccess = false;

        /// <summary>
        /// None of the factories fill Datas; only result receives a payload.
        /// </summary>
        public object Datas {  get; set; }
        public Object result {  get; set; }

        /// <summary>
        /// When a factory without an InverterCMD is used, this keeps the enum default,
        /// SC_ReportInfo.
        /// </summary>
        public InverterCMD CMD { get; set; }
       
        public string Reason { get; set; }

        public static OperatorResult CreatFailResult(Exception ex)
        {
            OperatorResult result=new OperatorResult();
            result.IsSuccess = false;
            result.Datas = null;
            // Only the exception message is kept; the exception itself and its stack trace are
            // dropped.
            result.Reason = ex.Message;
            return result;
        }

        public static OperatorResult CreatFailResult(string ex)
        {
            OperatorResult result=new OperatorResult();
            result.IsSuccess = false;
            result.Datas = null;
            result.Reason = ex;
            return result;
        }

        public static OperatorResult CreatFailResult()
        {
            OperatorResult result = new OperatorResult();
            result.IsSuccess = false;
            result.Datas = null;
            result.Reason = string.Empty;
            return result;
        }

        public static OperatorResult CreatSuccessResult(object result)
        {
            OperatorResult result1 = new OperatorResult();
            result1.IsSuccess = true;
            // The payload goes into result while Datas keeps its default null.
            result1.result = result;
            result1.Reason = string.Empty;
            return result1;
        }

        public static OperatorResult CreatSuccessResult()
        {
            OperatorResult result = new OperatorResult();
            result.IsSuccess = true;
            result.Datas = null;
            result.Reason = string.Empty;
            return result;
        }

        public static OperatorResult CreatFailResult(InverterCMD cmd)
        {
            OperatorResult result = new OperatorResult();
            result.IsSuccess = false;
            result.Datas = null;
            result.Reason = string.Empty;
            result.CMD = cmd;
            return result;
        }
        public static OperatorResult CreatSuccessResult(InverterCMD cmd)
        {
            OperatorResult result = new OperatorResult();
            result.IsSuccess = true;
            result.Reason = string.Empty;
            result.CMD = cmd;
            return result;
        }

        public static OperatorResult CreatSuccessResult(InverterCMD cmd,object result)
        {
            OperatorResult result1 = new OperatorResult();
            result1.IsSuccess = true;
            result1.Reason = string.Empty;
            result1.CMD = cmd;
            result1.result = result;
            return result1;
        }

    }
}
