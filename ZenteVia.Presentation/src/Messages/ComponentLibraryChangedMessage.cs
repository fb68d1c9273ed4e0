namespace ZenteVia.Presentation.Messages;

/// <summary>
/// Signals that the component library has changed.
/// </summary>
public sealed record ComponentLibraryChangedMessage();
