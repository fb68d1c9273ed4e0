using System.Globalization;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// Full opacity for true, dimmed for false; the parameter may give the dimmed opacity (default 0.4).
/// </summary>
public sealed class BoolToOpacityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is true)
        {
            return 1.0;
        }

        return double.TryParse(parameter?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var dimmed)
            ? dimmed
            : 0.4;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
