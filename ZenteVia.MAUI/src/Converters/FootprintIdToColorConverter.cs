using System.Globalization;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// Gives each footprint id its own badge colour from the part palette; the same id (in any case)
/// always gets the same colour.
/// </summary>
public sealed class FootprintIdToColorConverter : IValueConverter
{
    private static readonly string[] Palette =
    {
        "#10B981", "#00F0FF", "#3B82F6", "#EF4444", "#8B5CF6", "#F59E0B", "#EC4899", "#84CC16",
    };

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string id || id.Length == 0)
        {
            return Color.FromArgb("#6B7280");
        }

        // A fixed sum of the characters, unlike string.GetHashCode, is the same in every run.
        var sum = 0;
        foreach (var c in id.ToLowerInvariant())
        {
            sum += c;
        }

        return Color.FromArgb(Palette[sum % Palette.Length]);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
