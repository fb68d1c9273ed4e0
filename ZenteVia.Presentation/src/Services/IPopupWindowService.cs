using ZenteVia.Presentation.Messages;

namespace ZenteVia.Presentation.Services;

/// <summary>
/// Platform abstraction for modal window management.
/// </summary>
public interface IPopupWindowService
{
    /// <summary>
    /// Opens the window identified by the modal type.
    /// </summary>
    void OpenModal(ModalType modalType);
}

/// <summary>
/// Result of save confirmation dialog.
/// </summary>
public enum SaveConfirmationResult
{
    /// <summary>
    /// Explicit values keep the numeric meaning stable if members are reordered.
    /// </summary>
    Save = 0,
    DontSave = 1,
    Cancel = 2
}
