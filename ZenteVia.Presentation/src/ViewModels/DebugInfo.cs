/*
 * Carries four debug text strings as a record, so equal contents compare equal; each defaults to
 * empty.
 */
namespace ZenteVia.Presentation.ViewModels;

public record DebugInfo
{
    public string ViewportInfo { get; init; } = "";
    public string MousePosition { get; init; } = "";
    public string SelectionInfo { get; init; } = "";
    public string PerformanceInfo { get; init; } = "";
}
