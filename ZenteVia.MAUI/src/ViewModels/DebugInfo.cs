using CommunityToolkit.Mvvm.ComponentModel;

namespace ZenteVia.MAUI.ViewModels;

/// <summary>
/// Debug information shown in the performance overlay
/// </summary>
public record DebugInfo
{
    /// <summary>
    /// Empty defaults keep readouts non-null; record equality compares all four strings.
    /// </summary>
    public string ViewportInfo { get; init; } = "";
    public string MousePosition { get; init; } = "";
    public string SelectionInfo { get; init; } = "";
    public string PerformanceInfo { get; init; } = "";
}
