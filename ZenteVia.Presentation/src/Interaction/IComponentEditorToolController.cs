/*
 * Routes world-space pointer events to the active editor tool, which acts on the passed view model
 * and exposes its ComponentEditorToolState. StateChanged reports changes, and pointer down also
 * receives whether Space is held.
 */
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.ViewModels;
using System;

namespace ZenteVia.Presentation.Interaction;

public interface IComponentEditorToolController
{
    ComponentEditorToolState State { get; }
    event EventHandler? StateChanged;

    void HandlePointerDown(Vector2 world, bool isSpaceDown, ComponentEditorViewModel viewModel);
    void HandlePointerMove(Vector2 world, ComponentEditorViewModel viewModel);
    void HandlePointerUp(Vector2 world, ComponentEditorViewModel viewModel);
    void HandlePointerExited();
    void CancelInteraction(ComponentEditorViewModel viewModel);
}
