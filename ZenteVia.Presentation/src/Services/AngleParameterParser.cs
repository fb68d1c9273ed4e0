using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVia.Domain.Common;

namespace ZenteVia.Presentation.Services;

/// <summary>
/// Configurable parser for extracting angles from AI tool parameters.
/// Supports Open/Closed Principle - add new parameter types without modifying existing code.
/// Uses TypeDiscovery for Plug-and-Play extractor registration.
/// </summary>
public sealed class AngleParameterParser : IAngleParameterParser
{
    private static readonly Lazy<AngleParameterParser> _default = new(() => new AngleParameterParser());
    
    /// <summary>
    /// Default singleton instance for backward compatibility.
    /// </summary>
    public static AngleParameterParser Instance => _default.Value;

    private readonly IReadOnlyList<IParameterAngleExtractor> _extractors;

    public AngleParameterParser(IEnumerable<IParameterAngleExtractor>? extractors = null)
    {
        // The order of the extractor list decides which extractor wins when more than one could
        // accept the same parameter type.
        _extractors = TypeDiscovery.ResolveOrDiscover(extractors, typeof(AngleParameterParser).Assembly).ToList();
    }

    /// <summary>
    /// Returns true for the first extractor that accepts the parameter. A null parameter, or a type
    /// that no extractor handles, gives false with degrees set to 0.
    /// </summary>
    public bool TryGetAngle(object? parameter, out float degrees)
    {
        if (parameter != null)
        {
            foreach (var extractor in _extractors)
            {
                if (extractor.TryExtract(parameter, out degrees))
                    return true;
            }
        }

        degrees = 0;
        return false;
    }
}

/// <summary>
/// Handles float-typed angle parameters.
/// </summary>
internal sealed class FloatAngleExtractor : IParameterAngleExtractor
{
    public bool TryExtract(object? parameter, out float degrees)
    {
        if (parameter is float f)
        {
            degrees = f;
            return true;
        }
        degrees = 0;
        return false;
    }
}

/// <summary>
/// Handles double-typed angle parameters.
/// </summary>
internal sealed class DoubleAngleExtractor : IParameterAngleExtractor
{
    public bool TryExtract(object? parameter, out float degrees)
    {
        if (parameter is double d)
        {
            // The narrowing cast can lose precision, and a double outside the float range becomes
            // infinity.
            degrees = (float)d;
            return true;
        }
        degrees = 0;
        return false;
    }
}

/// <summary>
/// Handles int-typed angle parameters.
/// </summary>
internal sealed class IntAngleExtractor : IParameterAngleExtractor
{
    public bool TryExtract(object? parameter, out float degrees)
    {
        if (parameter is int i)
        {
            degrees = i;
            return true;
        }
        degrees = 0;
        return false;
    }
}

/// <summary>
/// Handles string-typed angle parameters with invariant culture parsing.
/// </summary>
internal sealed class StringAngleExtractor : IParameterAngleExtractor
{
    public bool TryExtract(object? parameter, out float degrees)
    {
        // The invariant culture makes "90.5" parse the same way on every locale. Under a culture
        // that uses a decimal comma, "90,5" does not parse as 90.5.
        if (parameter is string s && float.TryParse(s, System.Globalization.NumberStyles.Float, 
            System.Globalization.CultureInfo.InvariantCulture, out float parsed))
        {
            degrees = parsed;
            return true;
        }
        degrees = 0;
        return false;
    }
}
