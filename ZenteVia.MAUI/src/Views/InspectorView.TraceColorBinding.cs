namespace ZenteVia.MAUI.Views;

public partial class InspectorView : ContentView
{
    /// <summary>
    /// Привязывает цвет дорожки и команду выбора цвета к ViewModel панели.
    /// </summary>
    private void BindTraceColor(BindableObject colorTarget, BindableProperty colorProperty, BindableObject commandTarget, BindableProperty commandProperty)
    {
        // Source is this view, so the path resolves through its ViewModel property, ignoring the
        // target's BindingContext.
        colorTarget.SetBinding(colorProperty, new Binding("ViewModel.TraceColor", source: this));
        // Same source rule applies, so command and colour follow the same ViewModel.
        commandTarget.SetBinding(commandProperty, new Binding("ViewModel.SelectTraceColorCommand", source: this));
    }
}
