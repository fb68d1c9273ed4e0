/*
 * Builds the inspector view from its compiled XAML, then attaches the selection stack list's item
 * template in code.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace ZenteVia.MAUI.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InspectorView : ContentView
{
    public InspectorView()
    {
        InitializeComponent();
        // Must run after InitializeComponent, which creates the SelectionStackList element this
        // call uses.
        BindableLayout.SetItemTemplate(SelectionStackList, CreateSelectionStackItemTemplate());
    }
}
