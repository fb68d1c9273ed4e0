using System.Globalization;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// The PNG preview of a library item as an image source; an item without preview bytes shows none.
/// </summary>
public sealed class PngBytesToImageSourceConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is byte[] { Length: > 0 } png
            ? ImageSource.FromStream(() => new MemoryStream(png))
            : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
