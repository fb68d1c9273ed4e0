/*
 * Holds one placed component's serializable state: its ID, the footprint it references, name,
 * optional value, position, rotation, size, lock flag and display color.
 */
using System.Text.Json.Serialization;

namespace ZenteVia.Domain.Models;

/// <summary>
/// Component data for JSON serialization.
/// </summary>
public sealed class ComponentData
{
    public string Id { get; set; } = string.Empty;
    public string FootprintId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Value { get; set; }
    public float X { get; set; }
    public float Y { get; set; }
    public float Rotation { get; set; }
    public bool Locked { get; set; }
    /// <summary>
    /// Serialized as the enum member's name instead of its number; the property may be null.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<JunctionType>))]
    public JunctionType? JunctionType { get; set; }
    public float Width { get; set; }
    public float Height { get; set; }
    /// <summary>
    /// The hex color used when a deserialized object has no color field.
    /// </summary>
    public string Color { get; set; } = "#7FBDE0";
}
