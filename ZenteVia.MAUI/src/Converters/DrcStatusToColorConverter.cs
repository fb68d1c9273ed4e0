using System.Globalization;
using ZenteVia.Presentation.Models;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// Colour of a design-rule check status: passed green, failed red, error orange, running amber,
/// idle grey.
/// </summary>
public sealed class DrcStatusToColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        DrcStatus.Pass => Color.FromArgb("#10B981"),
        DrcStatus.Fail => Color.FromArgb("#EF4444"),
        DrcStatus.Error => Color.FromArgb("#F97316"),
        DrcStatus.Running => Color.FromArgb("#F59E0B"),
        _ => Color.FromArgb("#71717A"),
    };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
