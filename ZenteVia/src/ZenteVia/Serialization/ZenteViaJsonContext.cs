using System.Collections.Generic;
using System.Text.Json.Serialization;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Serialization;
[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNameCaseInsensitive = true,
    ReferenceHandler = JsonKnownReferenceHandler.IgnoreCycles
)]
[JsonSerializable(typeof(ComponentDefinition))]
[JsonSerializable(typeof(List<ComponentDefinition>))]
[JsonSerializable(typeof(SymbolDefinition))]
[JsonSerializable(typeof(DrawingShape))]
[JsonSerializable(typeof(List<DrawingShape>))]
[JsonSerializable(typeof(Pin))]
[JsonSerializable(typeof(List<Pin>))]
[JsonSerializable(typeof(Size))]
[JsonSerializable(typeof(Vector2))]
[JsonSerializable(typeof(PinType))]
[JsonSerializable(typeof(PinShape))]
[JsonSerializable(typeof(DrawingShapeType))]
internal sealed partial class ZenteViaJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
{
}
