/*
 * Resolves the handler for a DrawingShapeType; Register adds handlers to that lookup.
 */
using ZenteVia.Domain.Models;

namespace ZenteVia.Presentation.Drawing;

public interface IDrawingShapeRegistry
{
    IDrawingShapeHandler GetHandler(DrawingShapeType type);
    void Register(IDrawingShapeHandler handler);
}
