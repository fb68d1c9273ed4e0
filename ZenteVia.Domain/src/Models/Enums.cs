/*
 * Defines the domain's enumerations for junction behaviour, canvas cursors, component categories
 * and kinds, pins, drawing shapes and decorations. Several are shaped for System.Text.Json:
 * PinShape, DrawingShapeType and Decoration carry a type-level string converter, while
 * ComponentCategory maps its members to display labels.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace ZenteVia.Domain.Models
{
    /// <summary>
    /// Each member's Description states how a junction couples neighbouring curve handles: mirrored
    /// for C1 continuity, fully free, or collinear with independent lengths for G1 continuity.
    /// </summary>
    public enum JunctionType
    {
        [Description("Neighbor handles mirror direction and offset for smooth C1 curve continuity.")]
        Smooth,
        [Description("Handles move freely without coupling or affecting neighboring trace curves.")]
        Independent,
        [Description("Neighbor handles align angle collinearly with independent lengths (G1 continuity).")]
        Linear
    }
    public enum CanvasCursorType { Default, Hand, Cross, SizeAll }
    public enum CanvasCursorBadgeType { None, Hand, Plus, Junction }
    /// <summary>
    /// When written through a string enum converter, each member uses its label, so ICsAndModules
    /// becomes "ICs &amp; Modules"; this enum carries no converter attribute of its own.
    /// </summary>
    public enum ComponentCategory
    {
        [JsonStringEnumMemberName("Passives")]
        Passives,
        [JsonStringEnumMemberName("Actives")]
        Actives,
        [JsonStringEnumMemberName("ICs & Modules")]
        ICsAndModules,
        [JsonStringEnumMemberName("Switches")]
        Switches,
        [JsonStringEnumMemberName("Connectors")]
        Connectors,
        [JsonStringEnumMemberName("Mechanical")]
        Mechanical,
        [JsonStringEnumMemberName("Routing")]
        Routing,
        [JsonStringEnumMemberName("Displays")]
        Displays,
        [JsonStringEnumMemberName("Diodes")]
        Diodes,
        [JsonStringEnumMemberName("Transistors")]
        Transistors,
        [JsonStringEnumMemberName("ICs")]
        ICs,
        [JsonStringEnumMemberName("Modules")]
        Modules,
        [JsonStringEnumMemberName("Custom")]
        Custom,
        [JsonStringEnumMemberName("Component")]
        Component,
        [JsonStringEnumMemberName("Other")]
        Other
    }
    public enum ComponentKind
    {
        Generic,
        Resistor,
        Capacitor,
        Diode,
        Led,
        Transistor,
        Dip,
        Header,
        ArduinoNano,
        Junction
    }

    public enum PinType
    {
        IO,
        Power,
        Ground,
        Input,
        Output,
        Bidirectional,
        OpenDrain,
        Passive,
        NoConnect
    }

    /// <summary>
    /// Values are written by name, so Rect appears as "Rect" rather than its ordinal 1; the same
    /// holds for the two enums below.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<PinShape>))]
    public enum PinShape
    {
        Circle,
        Rect,
        RoundRect,
        Oblong
    }

    [JsonConverter(typeof(JsonStringEnumConverter<DrawingShapeType>))]
    public enum DrawingShapeType
    {
        Line,
        Circle,
        Arc,
        Text,
        Path,
        Rect,
        Bezier
    }

    [JsonConverter(typeof(JsonStringEnumConverter<Decoration>))]
    public enum Decoration
    {
        Plus,
        Notch
    }
}
