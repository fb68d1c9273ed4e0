/*
 * Looks up footprint outline strategies by string outline key, and Register adds new ones.
 */
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Outlines;

public interface IFootprintOutlineRegistry
{
    IFootprintOutlineStrategy GetStrategy(string outlineKey);
    void Register(IFootprintOutlineStrategy strategy);
}
