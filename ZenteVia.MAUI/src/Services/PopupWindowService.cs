/*
 * Opens popup pages either as separate desktop windows or as modal pages, and closes them again.
 * OpenModal looks up a registered definition for a modal type, builds its page through the service
 * provider and hands it to OpenWindow, which does its work on the main thread. On Windows and Mac
 * it brings forward any open window with the same title or page type, or else opens a new sized
 * window. On other platforms it pushes the page modally inside a NavigationPage with a Close
 * toolbar item, skipping duplicates already on the modal stack.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using ZenteVia.MAUI.Services.Popups;
using ZenteVia.MAUI.Services.Platform;
using ZenteVia.Presentation.Services;
using Microsoft.Extensions.DependencyInjection;
using Page = Microsoft.Maui.Controls.Page;
using ModalType = ZenteVia.Presentation.Messages.ModalType;

namespace ZenteVia.MAUI.Services
{
    using Application = Microsoft.Maui.Controls.Application;

    public sealed class PopupWindowService : IPopupWindowService, IMauiPopupWindowService
    {
        private const string CloseText = "Close";
        private readonly IServiceProvider _serviceProvider;
        private readonly IPopupPageRegistry _popupPageRegistry;

        public PopupWindowService(
            IServiceProvider serviceProvider,
            IPopupPageRegistry? popupPageRegistry = null)
        {
            _serviceProvider = serviceProvider;
            // The registry is chosen in order: the explicit argument, then one from the container,
            // then the shared PopupPageRegistry.Instance.
            _popupPageRegistry = popupPageRegistry
                ?? serviceProvider.GetService<IPopupPageRegistry>()
                ?? PopupPageRegistry.Instance;
        }

        public void OpenModal(ModalType modalType)
        {
            // A modal type with no registered definition is ignored silently.
            if (_popupPageRegistry.TryGetDefinition(modalType, out var definition))
            {
                var page = definition.CreatePage(_serviceProvider);
                OpenWindow(page, definition.Title, definition.Width, definition.Height);
            }
        }

        public void OpenWindow(Page page, string title, double width = 480, double height = 600)
        {
            // The work is posted, so this returns before any window or modal is open.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (OperatingSystem.IsWindows() || 
                    OperatingSystem.IsMacCatalyst() || 
                    OperatingSystem.IsMacOS())
                {
                    // Check if a window with this title or page type is already open
                    var existingWindow = Application.Current?.Windows.FirstOrDefault(w => 
                        string.Equals(w.Title, title, StringComparison.OrdinalIgnoreCase) ||
                        (w.Page != null && page != null && w.Page.GetType() == page.GetType()));

                    // When a match exists, that window is only activated: the new page is dropped
                    // and width and height are ignored.
                    if (existingWindow != null)
                    {
                        PlatformWindowServiceFactory.Instance.ActivateWindow(existingWindow);
                        return;
                    }

                    var window = new Window(page)
                    {
                        Title = title,
                        Width = width,
                        Height = height
                    };

                    Application.Current?.OpenWindow(window);
                }
                else
                {
                    // The task is not awaited, so its exceptions are not observed here.
                    _ = OpenModalPageAsync(page, title);
                }
            });
        }

        private static async Task OpenModalPageAsync(Page page, string title)
        {
            page.Title = title;
            EnsureCloseToolbarItem(page);
            // Only the first application window's navigation is used. With no window, the page
            // gets its title and Close item but is never shown.
            var navigation = Application.Current?.Windows.FirstOrDefault()?.Page?.Navigation;
            if (navigation is null) return;

            var currentModals = navigation.ModalStack.ToList();
            var existingModal = currentModals.FirstOrDefault(p =>
                string.Equals(p.Title, title, StringComparison.OrdinalIgnoreCase) ||
                (p is NavigationPage np && 
                 (string.Equals(np.CurrentPage?.Title, title, StringComparison.OrdinalIgnoreCase) || 
                  (np.CurrentPage != null && page != null && np.CurrentPage.GetType() == page.GetType()))) ||
                (page != null && p.GetType() == page.GetType()));

            // A modal matching by title, by the wrapped current page's title or type, or by its
            // own type counts as already open, so nothing is pushed.
            if (existingModal is not null) return;

            // The NavigationPage wrapper gives the page a navigation bar where its toolbar items,
            // including Close, can appear.
            await navigation.PushModalAsync(new NavigationPage(page));
        }

        /// <summary>
        /// Closes a popup page: pops it when shown modally; otherwise the page has its own window.
        /// </summary>
        internal static async Task ClosePageAsync(Page page)
        {
            // With any modal present, the topmost modal page is popped.
            if (page.Navigation?.ModalStack?.Count > 0)
                await page.Navigation.PopModalAsync();
            else
            {
                var window = page.Window ?? page.Parent as Window;
                // Requiring more than one window keeps the last remaining window open, so a
                // single-window app closes nothing here.
                if (window != null && Application.Current != null && Application.Current.Windows.Count > 1)
                    Application.Current.CloseWindow(window);
            }
        }

        private static void EnsureCloseToolbarItem(Page page)
        {
            // The close item is found by its AutomationId, so calling this again on the same page
            // adds no second item.
            if (page.ToolbarItems.Any(ti => ti.AutomationId == CloseText))
            {
                return;
            }

            var closeItem = new ToolbarItem
            {
                Text = CloseText,
                AutomationId = CloseText,
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            };

            // The handler pops only when a modal is present, so the item does nothing on a page in
            // its own desktop window.
            closeItem.Clicked += async (sender, args) =>
            {
                if (page.Navigation?.ModalStack?.Count > 0)
                {
                    await page.Navigation.PopModalAsync();
                }
            };

            page.ToolbarItems.Add(closeItem);
        }
    }
}
