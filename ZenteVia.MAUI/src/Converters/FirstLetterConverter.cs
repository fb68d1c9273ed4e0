using System.Globalization;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// The first letter of a name in upper case, for the letter badge of a library item.
/// </summary>
public sealed class FirstLetterConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string text && !string.IsNullOrWhiteSpace(text)
            ? text.Trim()[..1].ToUpper(culture)
            : string.Empty;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
