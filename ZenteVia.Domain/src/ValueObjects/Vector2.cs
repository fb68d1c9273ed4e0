using System.Globalization;
using System.Text.Json.Serialization;

namespace ZenteVia.Domain.ValueObjects;

/// <summary>
/// Immutable 2D vector in board millimetres (JSON: {"X":..,"Y":..}).
/// </summary>
public readonly struct Vector2 : IEquatable<Vector2>
{
    public float X { get; init; }
    public float Y { get; init; }

    /// <summary>
    /// System.Text.Json uses this constructor and matches x and y to X and Y by name, ignoring
    /// case.
    /// </summary>
    [JsonConstructor]
    public Vector2(float x, float y)
    {
        X = x;
        Y = y;
    }

    public static Vector2 Zero => default;

    /// <summary>Euclidean length.</summary>
    [JsonIgnore]
    public float Length => MathF.Sqrt(X * X + Y * Y);

    /// <summary>Unit vector in the same direction; <see cref="Zero"/> for a zero vector.</summary>
    [JsonIgnore]
    public Vector2 Normalized
    {
        get
        {
            var length = Length;
            return length > 0f ? new Vector2(X / length, Y / length) : Zero;
        }
    }

    public static float Distance(in Vector2 a, in Vector2 b) => (a - b).Length;

    public static float Dot(in Vector2 a, in Vector2 b) => a.X * b.X + a.Y * b.Y;

    /// <summary>Rotates counter-clockwise about the origin by <paramref name="degrees"/>.</summary>
    public Vector2 RotateDegrees(float degrees)
    {
        // Zero returns this unchanged and skips the rounding of Cos and Sin. For example, (1, 0)
        // turned by 90 gives about (0, 1), with a tiny X.
        if (degrees == 0f)
        {
            return this;
        }

        var radians = degrees * MathF.PI / 180f;
        var cos = MathF.Cos(radians);
        var sin = MathF.Sin(radians);
        return new Vector2(X * cos - Y * sin, X * sin + Y * cos);
    }

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Vector2 operator -(Vector2 v) => new(-v.X, -v.Y);
    public static Vector2 operator *(Vector2 v, float s) => new(v.X * s, v.Y * s);
    public static Vector2 operator *(float s, Vector2 v) => new(v.X * s, v.Y * s);
    /// <summary>
    /// Dividing by zero follows float rules and gives infinity or NaN instead of throwing.
    /// </summary>
    public static Vector2 operator /(Vector2 v, float s) => new(v.X / s, v.Y / s);
    public static bool operator ==(Vector2 a, Vector2 b) => a.Equals(b);
    public static bool operator !=(Vector2 a, Vector2 b) => !a.Equals(b);

    /// <summary>
    /// Equality is exact with no tolerance, so values that differ only by rounding are unequal.
    /// </summary>
    public bool Equals(Vector2 other) => X.Equals(other.X) && Y.Equals(other.Y);
    public override bool Equals(object? obj) => obj is Vector2 other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(X, Y);

    /// <summary>
    /// Invariant culture and at most two decimals: (1.5, 2.0) prints as (1.5, 2), and (1/3, 1)
    /// prints as (0.33, 1).
    /// </summary>
    public override string ToString() =>
        string.Create(CultureInfo.InvariantCulture, $"({X:0.##}, {Y:0.##})");
}
