using System.Globalization;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// False when the bound value is null, true otherwise (App.xaml also names it IsNotNullConverter).
/// </summary>
public sealed class NullToFalseConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
