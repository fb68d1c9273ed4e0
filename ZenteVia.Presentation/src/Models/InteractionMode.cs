/*
 * Names the interaction modes: select, place, route, pan and zoom.
 */
namespace ZenteVia.Presentation.Models;

public enum InteractionMode
{
    Select,
    Place,
    Route,
    Pan,
    Zoom
}
