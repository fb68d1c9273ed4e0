using System.Globalization;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// True when the bound value is null, e.g. to show a placeholder while nothing is set.
/// </summary>
public sealed class NullToTrueConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
