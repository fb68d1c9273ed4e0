namespace ZenteVia.Application.Services.Interfaces;

/// <summary>
/// Outcome of parsing an SVG board outline: on success the path moved to the origin and its size
/// in millimetres, otherwise an error message.
/// </summary>
public sealed record BoardOutlineResult(
    bool Success,
    string? NormalizedSvgPath,
    float WidthMm,
    float HeightMm,
    string? ErrorMessage);
