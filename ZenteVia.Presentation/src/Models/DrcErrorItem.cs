namespace ZenteVia.Presentation.Models;

/// <summary>
/// One design rule message in the inspector; Index is its position in the violation list.
/// </summary>
public sealed record DrcErrorItem(string Message, int Index);
