using ZenteVia.Application.Services.Interfaces;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using System.Collections.Generic;
using System.Text.Json;

namespace ZenteVia.Infrastructure.Export;


public sealed class GrblExportService : IGrblExportService
{
    /// <summary>
    /// Builds a case-insensitive map from "componentId.pinName" and "componentId.pinId" to board
    /// position, so callers can look a pin up by either form.
    /// </summary>
    static private Dictionary<string, Vector2> BuildPinPositionLookup(List<PCBComponent> components, IFootprintFactory footprintFactory)
    {
        Dictionary<string, Vector2> pinPositions = new Dictionary<string, Vector2>(System.StringComparer.OrdinalIgnoreCase);
        foreach (PCBComponent component in components)
        {
            ComponentDefinition footprint = footprintFactory.GetFootprint(component.FootprintId);
            // Components whose footprint cannot be resolved contribute no pins.
            if (footprint == null)
                continue;
            foreach (Pin pin in footprint.Pins)
            {
                // The pin offset is rotated about the component origin before the placement is
                // added.
                Vector2 position = component.Position + pin.LocalPos.RotateDegrees(component.Rotation);
                pinPositions[component.Id + "." + pin.Name] = position;
                // Later writes overwrite earlier ones when keys collide, including name and id
                // colliding.
                pinPositions[component.Id + "." + pin.Id] = position;
            }
        }
        return pinPositions;
    }
}
