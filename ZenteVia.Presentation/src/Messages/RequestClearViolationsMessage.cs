namespace ZenteVia.Presentation.Messages;

/// <summary>
/// Message to request clearing DRC violations from the viewport.
/// </summary>
public sealed record RequestClearViolationsMessage;
