using ZenteVia.MAUI.Services;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.MAUI.Views;

public partial class AboutPage : ContentPage
{
    public AboutPage(ModalViewModel viewModel)
    {
        // Controls declared in the XAML exist only after InitializeComponent, so it runs first.
        InitializeComponent();
        BindingContext = viewModel;
    }

    private async void OnCloseButtonClicked(object? sender, EventArgs e) => await PopupWindowService.ClosePageAsync(this);
}
