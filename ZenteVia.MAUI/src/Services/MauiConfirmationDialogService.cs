/*
 * Asks the user on the main thread whether to save changes and maps the answer to a
 * SaveConfirmationResult. It shows an action sheet on the first window's page. If that call
 * throws, it shows a two-button alert instead. With no page available, it returns Discard without
 * asking.
 */
using ZenteVia.Presentation.Services;

namespace ZenteVia.MAUI.Services;

public sealed class MauiConfirmationDialogService : IConfirmationDialogService
{
    public async Task<SaveConfirmationResult> AskSaveConfirmationAsync(string title, string message)
        => await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var page = Application.Current?.Windows.FirstOrDefault()?.Page;

            if (page is null)
            {
                return SaveConfirmationResult.Discard;
            }

            try
            {
                var action = await page.DisplayActionSheet(
                    title,
                    Localization.LookupTable.kF(),
                    Localization.LookupTable.kf(),
                    Localization.LookupTable.kG());

                // The selected button text is compared against the lookup strings that were passed
                // as buttons. A match with kG gives Save, kf gives Discard, and any other value
                // gives Cancel.
                return action == Localization.LookupTable.kG()
                    ? SaveConfirmationResult.Save
                    : action == Localization.LookupTable.kf()
                        ? SaveConfirmationResult.Discard
                        : SaveConfirmationResult.Cancel;
            }
            catch
            {
                // The fallback alert has no Cancel outcome: true means Save and false means
                // Discard.
                var saveChanges = await page.DisplayAlert(
                    title,
                    message,
                    Localization.LookupTable.kG(),
                    Localization.LookupTable.kf());

                return saveChanges
                    ? SaveConfirmationResult.Save
                    : SaveConfirmationResult.Discard;
            }
        });
}
