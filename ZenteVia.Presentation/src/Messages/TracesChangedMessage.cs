/*
 * Sealed record that carries a read-only list of Trace items as one message.
 */
using ZenteVia.Domain.Models;
using System.Collections.Generic;

namespace ZenteVia.Presentation.Messages;

public sealed record TracesChangedMessage(IReadOnlyList<Trace> Traces);
