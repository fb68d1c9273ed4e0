using System.Globalization;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// Negates a bool both ways, so it also serves two-way bindings (a non-bool counts as false).
/// </summary>
public sealed class InvertedBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;
}
