/*
 * Opens the component editor, optionally preloaded with a footprint, and picks how to show it by
 * platform. Each call resolves a fresh ComponentEditorPage from the service provider. On Windows
 * and macOS, an editor window that is already open is reused instead of opening another, and that
 * window gets the footprint and is brought to the front. On other platforms the page is shown as a
 * modal over the first window's page.
 */
using ZenteVia.MAUI.Views;
using ZenteVia.MAUI.Services.Platform;
using ZenteVia.Presentation.Services;
using ZenteVia.Presentation.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace ZenteVia.MAUI.Services;

public sealed class ComponentEditorWindowService : IComponentEditorWindowService
{
    private readonly IServiceProvider _serviceProvider;

    public ComponentEditorWindowService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public void OpenEditorWindow(string? footprintId = null)
    {
        // The work is queued on the UI thread because pages and windows are created here, and the
        // method returns before any of it runs.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            var editorPage = _serviceProvider.GetRequiredService<ComponentEditorPage>();

            if (!string.IsNullOrWhiteSpace(footprintId)
                && editorPage.BindingContext is ComponentEditorViewModel viewModel)
            {
                // The footprint is loaded before any window check. When an editor window
                // already exists, this fresh page is discarded and that window loads it instead.
                viewModel.LoadFootprint(footprintId);
            }

            if (OperatingSystem.IsWindows() || OperatingSystem.IsMacCatalyst() || OperatingSystem.IsMacOS())
            {
                var app = Microsoft.Maui.Controls.Application.Current;
                if (app is not null)
                {
                    // A window counts as the editor if its title equals the localized editor
                    // title, ignoring case, or if its page has the same type as the new page.
                    var existingWindow = app.Windows.FirstOrDefault(window =>
                        string.Equals(window.Title, LocalizationResourceManager.Instance["ComponentEditor_Title"], StringComparison.OrdinalIgnoreCase)
                        || (window.Page is not null && editorPage is not null && window.Page.GetType() == editorPage.GetType()));

                    if (existingWindow is not null)
                    {
                        if (!string.IsNullOrWhiteSpace(footprintId)
                            && existingWindow.Page?.BindingContext is ComponentEditorViewModel existingViewModel)
                        {
                            existingViewModel.LoadFootprint(footprintId);
                        }

                        PlatformWindowServiceFactory.Instance.ActivateWindow(existingWindow);
                        return;
                    }
                }

                var window = new Microsoft.Maui.Controls.Window(editorPage)
                {
                    Title = LocalizationResourceManager.Instance["ComponentEditor_Title"],
                    Width = 560,
                    Height = 760
                };

                // With no current application, the window is built but never opened.
                Microsoft.Maui.Controls.Application.Current?.OpenWindow(window);
                return;
            }

            // The returned task is discarded, so the caller does not wait for the modal to appear.
            _ = OpenModalAsync(editorPage);
        });
    }

    private static async Task OpenModalAsync(Page page)
    {
        var currentPage = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
        // With no window, or no navigation on its page, the editor is not shown at all.
        if (currentPage?.Navigation is not null)
        {
            // Wrapping the page in a NavigationPage gives the modal its own navigation stack.
            await currentPage.Navigation.PushModalAsync(new NavigationPage(page));
        }
    }
}
