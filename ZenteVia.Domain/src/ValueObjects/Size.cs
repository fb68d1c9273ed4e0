namespace ZenteVia.Domain.ValueObjects;

/// <summary>Width and height in millimetres (JSON: {"Width":..,"Height":..}).</summary>
public readonly record struct Size(double Width, double Height);
