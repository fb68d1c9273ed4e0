using System.Text.Json.Serialization;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Domain.Models;

/// <summary>
/// A footprint in the component library: body size and outline, pins in the component's local mm
/// frame, and the symbol drawn on the board. Stored as JSON through ZenteViaJsonContext.
/// </summary>
public sealed record ComponentDefinition : IFootprint
{
    public string Id { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string? ShortName { get; init; }
    public Size Size { get; init; }
    public string Shape { get; init; } = "rect";
    public string? Outline { get; init; }

    /// <summary>The outline key to draw: <see cref="Outline"/> when set, else <see cref="Shape"/>.</summary>
    [JsonIgnore]
    public string EffectiveOutline => string.IsNullOrWhiteSpace(Outline) ? Shape : Outline;

    public IReadOnlyList<Pin> Pins { get; init; } = [];
    public SymbolDefinition? Symbol { get; init; }

    [JsonConverter(typeof(JsonStringEnumConverter<ComponentCategory>))]
    public ComponentCategory Category { get; init; } = ComponentCategory.Other;

    [JsonConverter(typeof(JsonStringEnumConverter<ComponentKind>))]
    public ComponentKind Kind { get; init; } = ComponentKind.Generic;

    public bool IsBuiltIn { get; init; }
    public bool ShowInLibrary { get; init; } = true;
    public string? IconGlyph { get; init; }
    public string? IconFontFamily { get; init; }
}
