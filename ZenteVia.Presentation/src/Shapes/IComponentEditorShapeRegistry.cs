/*
 * Holds the registered editor shape handlers, resolving them by shape kind or by tool name and
 * exposing all handlers and tool definitions. GetHandler returns a handler, while FindByToolName
 * may return null.
 */
using ZenteVia.Presentation.Models;
using System.Collections.Generic;

namespace ZenteVia.Presentation.Shapes;

public interface IComponentEditorShapeRegistry
{
    IComponentEditorShapeHandler GetHandler(ComponentEditorShapeKind kind);
    IComponentEditorShapeHandler? FindByToolName(string toolName);
    IReadOnlyList<IComponentEditorShapeHandler> AllHandlers { get; }
    IReadOnlyList<ComponentEditorToolDefinition> ToolDefinitions { get; }
    void Register(IComponentEditorShapeHandler handler);
}
