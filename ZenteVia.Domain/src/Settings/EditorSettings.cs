/*
 * App-wide hit-test radii and selection tolerance are mutable static properties, so a change is
 * seen by every reader.
 */
using ZenteVia.Domain.Constants;

namespace ZenteVia.Domain.Settings;

/// <summary>
/// Gobal (App-wide) settings for the editor.
/// </summary>
public static class EditorSettings
{
    /// <summary>
    /// Unlike the other three properties, this one defaults to a literal rather than a
    /// PcbInteractionDefaults constant.
    /// </summary>
    public static float TraceHitRadius { get; set; } = 0.5f;
    public static float PinHitRadius { get; set; } = PcbInteractionDefaults.PinHitRadiusMm;
    public static float HandleHitRadius { get; set; } = PcbInteractionDefaults.HandleHitRadiusMm;
    public static float SelectionTolerance { get; set; } = PcbInteractionDefaults.SelectionToleranceMm;
}
