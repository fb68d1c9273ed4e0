namespace ZenteVia.Presentation.Messages;

/// <summary>
/// The dialogs and windows the editor can open; each has one modal handler and, where the
/// platform shows a popup, one popup page definition.
/// </summary>
public enum ModalType
{
    ComponentLibrary,
    KeyboardShortcuts,
    Settings,
    Export,
    About,
    DrcReport,
    ComponentEditor
}

/// <summary>
/// Asks the modal view model to open the dialog of the given type.
/// </summary>
public sealed record RequestShowModalMessage(ModalType Type);
