/*
 * Empty sealed record with no fields, so any two instances compare equal.
 */
namespace ZenteVia.Presentation.Messages;

public sealed record RequestCancelPlacementMessage;
