/*
 * Converts SVG lengths to millimetres by multiplying by a per-unit factor from a case-insensitive
 * built-in table, or from a caller-supplied table.
 */
using System;
using System.Collections.Generic;

namespace ZenteVia.Application.Services.SvgOutline;

public sealed class SvgUnitConverter : ISvgUnitConverter
{
    public static SvgUnitConverter Instance => _instance.Value;
    public SvgUnitConverter(IReadOnlyDictionary<string, float>? customFactors = null)
    {
        // A custom table replaces the defaults entirely and keeps its own key comparer.
        _factors = customFactors ?? new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase)
        {
            { "mm", 1f },
            { "cm", 10f },
            { "in", 25.4f },
            { "pt", 0.35277778f },
            { "pc", 4.233333f },
            { "px", 0.26458332f }
        };
    }

    /// <summary>
    /// Unknown units return the value unchanged: 2 with "in" gives 50.8, while 2 with "em" stays 2.
    /// </summary>
    public float ConvertToMm(float value, string unit) => _factors.TryGetValue(unit, out var factor) ? value * factor : value;

    private readonly IReadOnlyDictionary<string, float> _factors;
    private static readonly Lazy<SvgUnitConverter> _instance = new(() => new SvgUnitConverter());
}
