namespace ZenteVia.Presentation.Messages;

/// <summary>
/// Message used to notify the canvas about changes in grid settings.
/// </summary>
public sealed record GridSettingsChangedMessage(float GridSize, bool IsGridVisible, bool IsGridSnapped);
