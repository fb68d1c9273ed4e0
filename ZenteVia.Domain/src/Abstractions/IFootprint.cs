/*
 * Describes a footprint through its identifier, name, size, shape string and read-only list of
 * pins.
 */
using System.Collections.Generic;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Domain.Abstractions
{
    public interface IFootprint
    {
        string Id { get; }
        string Name { get; }
        Size Size { get; }
        string Shape { get; }
        IReadOnlyList<Models.Pin> Pins { get; }
    }
}
