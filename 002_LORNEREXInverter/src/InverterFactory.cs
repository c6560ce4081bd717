/*
 * Casts the given object to IInverter and returns null when it does not implement it; nothing is
 * constructed.
 */
using System;
namespace LORNEREX.Inverter
{
    public class InverterFactory
    {
        public static IInverter CreatInverter(Object t)
        {
            if (t is IInverter)
                return t as IInverter;
            return null;
        }
    }
}
