using ZenteVia.MAUI.Services;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.MAUI.Views;

public partial class SettingsPage : ContentPage
{
    public SettingsPage(ModalViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    /// <summary>
    /// An event handler must return void, so async void is used, and the close is awaited inside
    /// it.
    /// </summary>
    private async void OnCloseButtonClicked(object? sender, EventArgs e) => await PopupWindowService.ClosePageAsync(this);
}
