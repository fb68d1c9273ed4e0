using Microsoft.Maui.Controls;

namespace ZenteVia.MAUI.Views;

public partial class InspectorView : ContentView
{
}
