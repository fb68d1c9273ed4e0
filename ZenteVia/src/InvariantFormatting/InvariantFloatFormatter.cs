/*
 * Rounds a float to four decimal places as a double and formats it with the invariant culture,
 * independent of the machine's locale.
 */
using System.Globalization;

namespace InvariantFormatting;
static class InvariantFloatFormatter
{
    public static string FormatRounded(float value) => System.Math.Round((double)value, 4).ToString(App.Strings.StringTable.StringEntry2(), Culture);
    static readonly System.Globalization.CultureInfo Culture = System.Globalization.CultureInfo.InvariantCulture;
}
