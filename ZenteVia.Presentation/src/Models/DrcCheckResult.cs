namespace ZenteVia.Presentation.Models;

/// <summary>
/// Outcome of the last finished design rule check; None before any check or after clearing.
/// </summary>
public enum DrcCheckResult
{
    None,
    Pass,
    Fail
}
