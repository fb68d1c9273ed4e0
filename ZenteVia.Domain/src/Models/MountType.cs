using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenteVia.Domain.Models;

/// <summary>
/// Routes every MountType through the converter below, so values serialize as "SMD"/"TH" tokens.
/// </summary>
[JsonConverter(typeof(MountTypeJsonConverter))]
public enum MountType
{
    ThroughHole = 0,
    Smd = 1
}

/// <summary>
/// Accepts "SMD" / "TH" string tokens as well as numeric values (0 = ThroughHole, 1 = Smd).
/// </summary>
public sealed class MountTypeJsonConverter : JsonConverter<MountType>
{
    public override MountType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
        {
            var s = reader.GetString();
            // Only "SMD", in any casing, reads as Smd; "TH", unknown tokens and null strings all
            // read as ThroughHole.
            return string.Equals(s, "SMD", StringComparison.OrdinalIgnoreCase)
                ? MountType.Smd
                : MountType.ThroughHole;
        }

        if (reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out var n))
        {
            // An undefined number such as 7, or one beyond Int32 range, falls back to ThroughHole
            // instead of throwing.
            return Enum.IsDefined(typeof(MountType), n) ? (MountType)n : MountType.ThroughHole;
        }

        return MountType.ThroughHole;
    }

    /// <summary>
    /// Every value other than Smd is written as "TH".
    /// </summary>
    public override void Write(Utf8JsonWriter writer, MountType value, JsonSerializerOptions options) =>
        writer.WriteStringValue(value == MountType.Smd ? "SMD" : "TH");
}
