/*
 * Modal page of keyboard shortcuts that binds the given view model, lets a platform helper set up
 * its scroll view once loaded, and closes itself through the popup window service.
 */
using ZenteVia.MAUI.Services;
using ZenteVia.MAUI.Services.Platform;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.MAUI.Views;

/// <summary>
/// 快捷键说明页面（模态）。
/// </summary>
public partial class ShortcutsPage : ContentPage
{
    private readonly IMainPagePlatformHelper _platformHelper = MainPagePlatformHelperFactory.Create();

    public ShortcutsPage(ModalViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        // The scroll view setup waits for Loaded, after the page has been loaded, instead of
        // running in the constructor.
        Loaded += (_, _) => _platformHelper.ConfigureScrollView(this.FindByName<ScrollView>("ShortcutsScrollView"));
    }

    private async void OnCloseButtonClicked(object? sender, EventArgs e) => await PopupWindowService.ClosePageAsync(this);
}
