using System.Globalization;

namespace ZenteVia.MAUI.Converters;

/// <summary>
/// Stroke of a colour swatch: white when the swatch's colour (the first value) is the selected
/// colour (the second value), ignoring case; transparent otherwise.
/// </summary>
public sealed class SelectedColorStrokeConverter : IMultiValueConverter
{
    public object? Convert(object?[] values, Type targetType, object? parameter, CultureInfo culture)
    {
        var isSelected = values.Length >= 2
            && values[0] is string swatch
            && values[1] is string selected
            && string.Equals(swatch, selected, StringComparison.OrdinalIgnoreCase);
        return isSelected ? Colors.White : Colors.Transparent;
    }

    public object?[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
