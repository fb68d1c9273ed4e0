using System.Globalization;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// Turns a colour string such as "#10B981" into a Color; an empty or unreadable string gives
/// transparent.
/// </summary>
public sealed class HexStringToColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string hex && Color.TryParse(hex, out var color) ? color : Colors.Transparent;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
