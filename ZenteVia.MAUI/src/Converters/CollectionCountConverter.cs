using System.Collections;
using System.Globalization;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// The number of items in a collection (0 for null).
/// </summary>
public sealed class CollectionCountConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is ICollection collection ? collection.Count : 0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
