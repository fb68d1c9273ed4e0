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
        Loaded += (_, _) => _platformHelper.ConfigureScrollView(this.FindByName<ScrollView>("ShortcutsScrollView"));
    }

    private async void OnCloseButtonClicked(object? sender, EventArgs e)
    {
        // Pop when shown modally; otherwise the page has its own window.
        if (Navigation?.ModalStack?.Count > 0)
            await Navigation.PopModalAsync();
        else
        {
            var window = Window ?? Parent as Window;
            // Closes only while another window remains, so the last app window is never shut; with
            // one window the click does nothing.
            if (window != null && Microsoft.Maui.Controls.Application.Current != null && Microsoft.Maui.Controls.Application.Current.Windows.Count > 1)
                Microsoft.Maui.Controls.Application.Current.CloseWindow(window);
        }
    }
}
