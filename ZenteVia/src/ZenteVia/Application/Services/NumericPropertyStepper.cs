namespace ZenteVia.Application.Services;

using System.Globalization;

/// <summary>
/// Pure-logic helper for stepping a numeric property value by its declared
/// step, preserving the source string's decimal-place count.
/// </summary>
public static class NumericPropertyStepper
{
    /// <summary>
    /// Steps <paramref name="current"/> by <paramref name="step"/> in the
    /// given direction, rounded to 6 decimal places to kill floating-point
    /// drift (e.g. 0.1 + 0.1 + 0.1 = 0.30000000000000004 -> 0.3).
    /// </summary>
    public static double StepValue(double current, double step, bool increase)
    {
        // NaN/Infinity treated as 0 base.
        if (double.IsNaN(current) || double.IsInfinity(current))
            current = 0.0;

        // A zero, negative or non-finite step falls back to 1 so a step always moves the value.
        if (step <= 0 || double.IsNaN(step) || double.IsInfinity(step))
            step = 1.0;

        double result = increase ? (current + step) : (current - step);
        // Rounding to 6 places removes float drift, so 0.1 + 0.2 gives 0.3 rather than
        // 0.30000000000000004.
        return System.Math.Round(result, 6);
    }

    /// <summary>
    /// Steps a textual numeric value by <paramref name="step"/> and returns
    /// the new value as a string preserving the input's decimal-place count.
    ///
    /// Empty / whitespace input is treated as 0 + the step (so up-arrow on a
    /// blank box still produces a usable number). Non-numeric input returns
    /// <paramref name="fallback"/> unchanged (defaults to "0.0").
    /// </summary>
    public static string StepString(string? text, double step, bool increase, string fallback = "0.0")
    {
        if (step <= 0 || double.IsNaN(step) || double.IsInfinity(step))
            step = 1.0;

        // Blank input steps from 0 with one decimal place, so up with step 0.5 gives "0.5" and
        // down gives "-0.5".
        if (string.IsNullOrWhiteSpace(text))
            return Format(increase ? step : -step, step, decimalPlaces: 1);

        string s = text.Trim();
        // Invariant parsing is tried first so "1.5" reads the same in every culture; the current
        // culture is only a second chance for input like "1,5".
        if (!double.TryParse(s,
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out double current) &&
            !double.TryParse(s,
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.CurrentCulture,
                out current))
        {
            return fallback;
        }

        double stepped = StepValue(current, step, increase);

        // Preserve the source string's decimal-place count.
        int places = 0;
        // Only '.' is looked for, so a value parsed as "1,5" through the current culture takes its
        // places from the step instead.
        int dot = s.IndexOf('.');
        if (dot >= 0)
        {
            // "2.50" gives 2 places, so stepping by 0.1 yields "2.60" and keeps the trailing zero.
            places = s.Length - dot - 1;
        }
        else
        {
            // Step of 0.1 prints as "0.1" so step-derived places = 1, etc.
            string stepText = step.ToString(System.Globalization.CultureInfo.InvariantCulture);
            int stepDot = stepText.IndexOf('.');
            if (stepDot >= 0)
                places = stepText.Length - stepDot - 1;
        }

        // Clamped to 0..4 so a long decimal tail in the input cannot produce an overlong result.
        places = System.Math.Clamp(places, 0, 4);
        return Format(stepped, step, places);
    }

    private static string Format(double value, double step, int decimalPlaces)
    {
        if (decimalPlaces <= 0)
        {
            // No decimal places: print the rounded value without decimals.
            return System.Math.Round(value).ToString("0", CultureInfo.InvariantCulture);
        }
        return value.ToString("F" + decimalPlaces, CultureInfo.InvariantCulture);
    }
}
