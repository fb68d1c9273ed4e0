/*
 * Holds footprint identifiers as constants and offers case-insensitive checks that compare a raw
 * id string, a PCBComponent's FootprintId or a ComponentDefinition's Id against one of them.
 * ResolveKindFromId maps a footprint name to a ComponentKind through a fixed chain of exact and
 * prefix matches. Nothing here keeps state, so any method can be called in any order.
 */
using System;

namespace ZenteVia.Domain.Models;

public static class FootprintIdExtensions
{
    public const string Junction = "junction";
    public const string Resistor = "resistor";
    public const string Diode = "diode";
    public const string Led = "led";
    public const string Transistor = "transistor";
    public const string Inductor = "inductor";
    public const string Dip = "dip";
    public const string Header = "header";
    public const string ArduinoNano = "arduino_nano";

    /// <summary>
    /// The static string.Equals accepts nulls: two nulls count as equal and a single null gives
    /// false, so this works even on a null receiver.
    /// </summary>
    public static bool IsSameFootprint(this string footprintId, string targetId) 
        => string.Equals(footprintId, targetId, StringComparison.OrdinalIgnoreCase);

    public static bool IsJunction(this string footprintId) 
        => string.Equals(footprintId, Junction, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A null component gives false instead of throwing.
    /// </summary>
    public static bool IsFootprint(this PCBComponent component, string targetId) 
        => component != null && string.Equals(component.FootprintId, targetId, StringComparison.OrdinalIgnoreCase);

    public static bool IsJunction(this PCBComponent component) 
        => component != null && string.Equals(component.FootprintId, Junction, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Definitions are matched on Id, while components are matched on FootprintId.
    /// </summary>
    public static bool IsFootprint(this ComponentDefinition definition, string targetId) 
        => definition != null && string.Equals(definition.Id, targetId, StringComparison.OrdinalIgnoreCase);

    public static bool IsJunction(this ComponentDefinition definition) 
        => definition != null && string.Equals(definition.Id, Junction, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Checks run top to bottom and the first match wins, so a name must not satisfy an earlier
    /// test if it should reach a later one. For example, "dip16" starts with "DIP" ignoring case
    /// and resolves to Dip.
    /// </summary>
    public static ComponentKind ResolveKindFromId(string footprintId)
    {
        if (string.IsNullOrWhiteSpace(footprintId))
        {
            return ComponentKind.Generic;
        }

        if (footprintId.Equals("R_Axial_DIN0207", StringComparison.OrdinalIgnoreCase))
        {
            return ComponentKind.Resistor;
        }

        if (footprintId.StartsWith("C_Radial", StringComparison.OrdinalIgnoreCase))
        {
            return ComponentKind.Capacitor;
        }

        if (footprintId.Equals("D_Diode", StringComparison.OrdinalIgnoreCase))
        {
            return ComponentKind.Diode;
        }

        if (footprintId.Equals("LED_5mm", StringComparison.OrdinalIgnoreCase))
        {
            return ComponentKind.Led;
        }

        if (footprintId.Equals("TO-92", StringComparison.OrdinalIgnoreCase))
        {
            return ComponentKind.Transistor;
        }

        if (footprintId.StartsWith("DIP", StringComparison.OrdinalIgnoreCase))
        {
            return ComponentKind.Dip;
        }

        if (footprintId.StartsWith("Header", StringComparison.OrdinalIgnoreCase))
        {
            return ComponentKind.Header;
        }

        if (footprintId.Equals("ArduinoNano", StringComparison.OrdinalIgnoreCase))
        {
            return ComponentKind.ArduinoNano;
        }

        if (footprintId.Equals(Junction, StringComparison.OrdinalIgnoreCase))
        {
            return ComponentKind.Junction;
        }

        // Any name no check matches ends up as Generic.
        return ComponentKind.Generic;
    }
}
