/*
 * Converts between editor state and ComponentDefinition. BuildDefinition assembles a definition
 * from name, optional footprint id and outline, hole diameter, size, shapes and hidden SMD pins,
 * and LoadFromDefinition turns one back into a load result. Naming helpers derive pin labels,
 * categories and short names.
 */
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Models;
using System.Collections.Generic;

namespace ZenteVia.Presentation.Services;

public interface IComponentEditorFootprintService
{
    ComponentDefinition BuildDefinition(string componentName, string? editingFootprintId, string? outline, double defaultHoleDiameter, double width, double height, IReadOnlyList<ComponentEditorShape> shapes, IReadOnlyList<Pin> hiddenSmdPins);
    ComponentEditorLoadResult LoadFromDefinition(ComponentDefinition definition);
    string IncrementPinLabel(string current);
    ComponentCategory DetermineCategory(string name);
    string BuildShortName(string name);
}
