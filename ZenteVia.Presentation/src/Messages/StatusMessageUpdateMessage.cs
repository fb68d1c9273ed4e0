namespace ZenteVia.Presentation.Messages;

/// <summary>
/// Signals the status bar to display a new status message.
/// </summary>
/// <param name="Message">The message text to display in the status bar.</param>
public sealed record StatusMessageUpdateMessage(string Message);
