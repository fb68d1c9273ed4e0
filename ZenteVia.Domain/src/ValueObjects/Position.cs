namespace ZenteVia.Domain.ValueObjects;

/// <summary>A point on the board in millimetres, as reported by the design-rule check.</summary>
public readonly record struct Position(double X, double Y)
{
    public static Position Zero => default;
}
