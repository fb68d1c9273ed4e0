/*
 * Declares storage operations for component definitions keyed by string id; lookup may yield null
 * and deletion returns a bool.
 */
using System.Collections.Generic;
using ZenteVia.Domain.Models;

namespace ZenteVia.Domain.Abstractions
{
    public interface IFootprintFactory
    {
        ComponentDefinition? GetFootprint(string id);
        IEnumerable<ComponentDefinition> GetAll();
        void SaveComponent(ComponentDefinition definition);
        bool DeleteComponent(string id);
    }
}
