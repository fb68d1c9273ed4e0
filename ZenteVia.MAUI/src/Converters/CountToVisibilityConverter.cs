using System.Globalization;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// Visible (true) when a count is above zero.
/// </summary>
public sealed class CountToVisibilityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is int count && count > 0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
