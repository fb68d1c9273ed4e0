/*
 * Declares empty record types, and the type alone identifies which command is requested.
 */
namespace ZenteVia.Presentation.Messages;

/// <summary>
/// Having no members, any two instances of one such record compare equal by value.
/// </summary>
public sealed record RequestLoadExampleMessage();
public sealed record RequestNewProjectMessage();
public sealed record RequestUndoMessage();
public sealed record RequestRedoMessage();
public sealed record RequestCutMessage();
public sealed record RequestCopyMessage();
public sealed record RequestPasteMessage();
public sealed record RequestDeleteSelectedMessage();
public sealed record RequestDuplicateSelectedMessage();
public sealed record RequestClearSelectionMessage();
