/*
 * Converts a boxed NodeType into a bool for WPF bindings, giving true only for DEVICE; converting
 * back is not supported.
 */
using ASDA_Safe.Models;

using System;
using System.Globalization;
using System.Windows.Data;

namespace ASDA_Safe.ViewModels
{
    public class IsEnableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed NodeType, because a null or a value of another type throws
            // when unboxed here.
            if ((NodeType)value == NodeType.DEVICE)
                return true;
            return false;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
