namespace ZenteVia.Presentation.Services;

/// <summary>
/// Asks the user whether unsaved changes should be saved before they are lost.
/// </summary>
public interface IConfirmationDialogService
{
    Task<SaveConfirmationResult> AskSaveConfirmationAsync(string title, string message);
}
