/*
 * Names each editor command an input can request, from history, saving and zoom to selection,
 * deletion, rotation and nine numbered tool slots.
 */
namespace ZenteVia.Presentation.Models;

public enum ComponentEditorAction
{
    Undo,
    Redo,
    Save,
    Duplicate,
    SelectAll,
    ZoomIn,
    ZoomOut,
    ResetZoom,
    ResetView,
    Escape,
    DeleteSelected,
    RotateSelected,
    SelectTool1,
    SelectTool2,
    SelectTool3,
    SelectTool4,
    SelectTool5,
    SelectTool6,
    SelectTool7,
    SelectTool8,
    SelectTool9
}
