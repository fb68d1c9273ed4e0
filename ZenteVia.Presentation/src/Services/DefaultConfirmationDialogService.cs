/*
 * Asks whether to save by delegating to an optional handler; without one it answers DontSave at
 * once and shows no prompt.
 */
using System.Threading.Tasks;

namespace ZenteVia.Presentation.Services;

public class DefaultConfirmationDialogService : IConfirmationDialogService
{
    private readonly System.Func<string, string, Task<SaveConfirmationResult>>? _handler;

    public DefaultConfirmationDialogService(System.Func<string, string, Task<SaveConfirmationResult>>? handler = null)
    {
        _handler = handler;
    }

    public Task<SaveConfirmationResult> AskSaveConfirmationAsync(string title, string message)
    {
        // The handler's task is returned as is, not awaited or wrapped.
        if (_handler != null)
            return _handler(title, message);

        return Task.FromResult(SaveConfirmationResult.DontSave);
    }
}
