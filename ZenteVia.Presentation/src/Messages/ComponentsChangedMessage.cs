/*
 * Sealed record that carries a read-only list of PCBComponent items as one message.
 */
using ZenteVia.Domain.Models;
using System.Collections.Generic;

namespace ZenteVia.Presentation.Messages;

public sealed record ComponentsChangedMessage(IReadOnlyList<PCBComponent> Components);
