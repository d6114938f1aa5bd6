/*
 * Converts a bound object by calling the public parameterless method named in the
 * ConverterParameter and returning its result. A null value, a missing or non-string parameter, or
 * a method not found returns the value unchanged.
 */
using System;
using System.Windows.Data;
using System.Reflection;

namespace FenvaRio
{
    public sealed class MethodToValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
        {
            String methodName = parameter as String;
            if ((value == null) || (methodName == null))
            {
                return value;
            }

            MethodInfo info = value.GetType().GetMethod(methodName, new Type[0]);
            if (info == null)
            {
                return value;
            }

            object ret = null;

            try
            {
                // An exception thrown by the called method is swallowed, and the converter returns
                // null instead.
                ret = info.Invoke(value, new object[0]);
            }
            catch (Exception)
            {
            }

            return ret;
        }

        // ConvertBack is not implemented for a OneWay binding.
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("MethodToValueConverter can only be used for one way conversion.");
       }
    }
}
