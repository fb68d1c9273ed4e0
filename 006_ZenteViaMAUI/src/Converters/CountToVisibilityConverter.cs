using System.Collections;
using System.Globalization;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// Visible (true) when a count, or the number of items in a collection, is above zero.
/// </summary>
public sealed class CountToVisibilityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        int count => count > 0,
        ICollection collection => collection.Count > 0,
        _ => false,
    };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
