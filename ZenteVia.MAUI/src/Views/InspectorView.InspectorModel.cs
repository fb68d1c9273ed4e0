using ZenteVia.ComponentEditor;
using ZenteVia.Presentation.Services.Inspector;

namespace ZenteVia.MAUI.Views
{
    /// <summary>
    /// MAUI adapter for the shared ZenteVia inspector.
    /// </summary>
    public partial class InspectorView : ContentView
    {
        /// <summary>
        /// Created once per view before InitializeComponent runs; get-only, so it is never
        /// replaced.
        /// </summary>
        public InspectorModel Model { get; } = new();

        public InspectorView()
        {
            InitializeComponent();
        }
    }
}
