using Microsoft.Maui.Controls;

namespace ZenteVia.MAUI.Views;

public partial class InspectorView : ContentView
{
    // Binds to the selected component's colour through the view's own view model.
    private Binding CreateComponentColorBinding() =>
        new Binding("ViewModel.ComponentColor", source: this);

    // Binds to the command that opens the component colour picker.
    private Binding CreateSelectComponentColorCommandBinding() =>
        new Binding("ViewModel.SelectComponentColorCommand", source: this);
}
