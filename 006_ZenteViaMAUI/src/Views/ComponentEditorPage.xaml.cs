using ZenteVia.Components.Registry;
using ZenteVia.MAUI.Controls;

using Microsoft.Maui.Controls;

using Shapes = Microsoft.Maui.Controls.Shapes;

namespace ZenteVia.MAUI.Views;

public partial class ComponentEditorPage : ContentPage, IDisposable
{
}
