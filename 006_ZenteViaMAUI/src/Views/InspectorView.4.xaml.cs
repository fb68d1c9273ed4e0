using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.MAUI.Views;

public partial class InspectorView : ContentView
{
    public InspectorView()
    {
        // Builds the XAML-declared layout; named elements are null until this runs.
        InitializeComponent();
    }
}
