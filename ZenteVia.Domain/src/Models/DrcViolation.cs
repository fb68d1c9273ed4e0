/*
 * One design-rule violation: a message, a position, and any number of component ids.
 */
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Domain.Models;

public record DrcViolation(
        string Message,
        Position Location,
        params string[] InvolvedComponentIds
    );
