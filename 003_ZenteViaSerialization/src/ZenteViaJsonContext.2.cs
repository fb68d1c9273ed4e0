namespace ZenteVia.Serialization
{
    using global::System.Runtime;
    using global::ZenteVia.Domain.Models;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    // Only the listed types and the types reachable from their properties get metadata, so a new
    // root type needs its own attribute before it can be serialized through this context.
    // IgnoreCycles writes null where an object already on the current path would repeat, and
    // nothing records the link, so a cycle comes back as null on load. Case-insensitive names
    // affect reading only.
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(
        ReferenceHandler = global::System.Text.Json.Serialization.JsonKnownReferenceHandler.IgnoreCycles,
        PropertyNameCaseInsensitive = true,
        WriteIndented = true)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ZenteVia.Domain.Models.ComponentDefinition))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::ZenteVia.Domain.Models.ComponentDefinition>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ZenteVia.Domain.Models.SymbolDefinition))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ZenteVia.Domain.Models.DrawingShape))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::ZenteVia.Domain.Models.DrawingShape>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ZenteVia.Domain.Models.Pin))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::ZenteVia.Domain.Models.Pin>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ZenteVia.Domain.ValueObjects.Size))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ZenteVia.Domain.ValueObjects.Vector2))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ZenteVia.Domain.Models.PinType))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ZenteVia.Domain.Models.PinShape))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ZenteVia.Domain.Models.DrawingShapeType))]
    internal sealed partial class ZenteViaJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
    }
}
