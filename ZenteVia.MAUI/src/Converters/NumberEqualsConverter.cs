using System.Globalization;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// True when the bound number equals the number given as parameter (e.g. the grid size chip that is
/// active); both are read invariantly and compared within 0.0001.
/// </summary>
public sealed class NumberEqualsConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is null || parameter is null)
        {
            return false;
        }

        return double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
            && double.TryParse(System.Convert.ToString(parameter, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var expected)
            && Math.Abs(number - expected) < 0.0001;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
