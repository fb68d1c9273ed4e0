/*
 * Holds the main window's state for a board editor: the service dependencies, the five child view
 * models, the board's component, trace and pin collections, the selection and hover state, the
 * viewport, and the design-rule-check status. Almost every property is a partial property marked
 * with the CommunityToolkit `ObservableProperty` attribute. The toolkit's source generator
 * supplies its backing storage and raises change notifications on assignment.
 */
using ZenteVia.Application.Services.Interfaces;
using ZenteVia.ComponentEditor.Interfaces;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Actions.Export;
using ZenteVia.Presentation.Actions.Zoom;
using ZenteVia.Presentation.Collections;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace ZenteVia.Presentation.ViewModels
{
    /// <summary>
    /// Thin orchestrator: wires sub-ViewModels together, delegates all behavior.
    /// </summary>
    public partial class MainViewModel : ViewModelBase, IComponentEditorHost
    {
        /// <summary>
        /// 2.54 mm is one tenth of an inch, the usual pin pitch.
        /// </summary>
        private const float DefaultGridSize = 2.54f;

        #region Unique Dependencies

        /// <summary>
        /// Being readonly, these references can be assigned only during construction and stay fixed
        /// for the instance's lifetime.
        /// </summary>
        private readonly IDesignRuleCheckService _drcService;
        private readonly IBezierCurveService _bezierService;
        private readonly ICollisionDetectionService _collisionService;
        private readonly ISvgExportService _svgExportService;
        private readonly IGerberExportService _gerberExportService;
        private readonly IGrblExportService _grblExportService;
        private readonly IFootprintFactory _footprintFactory;
        private readonly IFileStorageService _fileStorageService;
        private readonly IExportActionRegistry _exportActionRegistry;
        private readonly IZoomActionRegistry _zoomActionRegistry;
        private readonly IAngleParameterParser _angleParameterParser;
        private readonly IConfirmationDialogService _confirmationDialogService;

        #endregion

        #region Sub-ViewModels

        /// <summary>
        /// The child view models are nullable, so readers such as `InitialGridSize` must tolerate
        /// them being unset.
        /// </summary>
        [ObservableProperty]
        public partial SidebarViewModel? SidebarViewModel { get; set; }

        [ObservableProperty]
        public partial InspectorViewModel? InspectorViewModel { get; set; }

        [ObservableProperty]
        public partial PCBCanvasViewModel? CanvasViewModel { get; set; }

        [ObservableProperty]
        public partial ToolbarViewModel? ToolbarViewModel { get; set; }

        [ObservableProperty]
        public partial ModalViewModel? ModalViewModel { get; set; }

        #endregion

        /// <summary>
        /// The interface member is implemented explicitly, so it is reachable only through an
        /// `IComponentEditorHost` reference. It falls back to 0 while `ToolbarViewModel` is null.
        /// </summary>
        float IComponentEditorHost.InitialGridSize => this.ToolbarViewModel?.GridSize ?? 0f;

        #region Collection & Viewport Properties

        /// <summary>
        /// Each collection starts empty. Replacing a collection raises a property change, while
        /// adding to it raises only the collection's own events.
        /// </summary>
        [ObservableProperty]
        public partial ObservableCollection<PCBComponent> Components { get; set; } = [];

        [ObservableProperty]
        public partial ObservableCollection<Trace> Traces { get; set; } = [];

        [ObservableProperty]
        public partial ObservableCollection<Pin> AllPins { get; set; } = [];

        [ObservableProperty]
        public partial ObservableHashSet<string> SelectedIds { get; set; } = [];

        /// <summary>
        /// This is a plain `HashSet`, so adding or removing ids raises no notification. Only
        /// assigning a new set does.
        /// </summary>
        [ObservableProperty]
        public partial HashSet<string> InvalidTraceIds { get; set; } = [];

        [ObservableProperty]
        public partial ObservableCollection<Vector2> ViolationMarkers { get; set; } = [];

        /// <summary>
        /// As a nullable int it can hold no index at all, which is the starting state.
        /// </summary>
        [ObservableProperty]
        public partial int? ActiveViolationIndex { get; set; }

        /// <summary>
        /// Starts at 1.0, so an unscaled value applies until something assigns another.
        /// </summary>
        [ObservableProperty]
        public partial float ActiveViolationScale { get; set; } = 1.0f;

        [ObservableProperty]
        public partial ObservableCollection<string> DrcMessages { get; set; } = [];

        [ObservableProperty]
        public partial string? HoveredPinId { get; set; }

        [ObservableProperty]
        public partial string? HoveredCompId { get; set; }

        [ObservableProperty]
        public partial string? HoveredTraceId { get; set; }

        [ObservableProperty]
        public partial bool IsFakeDragging { get; set; }

        [ObservableProperty]
        public partial string? FakeDragFootprintId { get; set; }

        /// <summary>
        /// Each instance gets its own viewport, so state is never shared between windows.
        /// Scale 10 means 1 mm is 10 px, so the 50.8 mm board is 508 px wide at the initial zoom.
        /// </summary>
        [ObservableProperty]
        public partial ViewportState Viewport { get; set; } = new() { X = 0, Y = 0, Scale = 10 };

        /// <summary>
        /// Nullable, so no marquee exists until one is assigned.
        /// </summary>
        [ObservableProperty]
        public partial MarqueeSelection? Marquee { get; set; }

        /// <summary>
        /// A new board is 50.8 mm (2 inches) square.
        /// </summary>
        [ObservableProperty]
        public partial float BoardWidth { get; set; } = Domain.Constants.PcbDefaults.DefaultBoardWidthMm;

        [ObservableProperty]
        public partial float BoardHeight { get; set; } = Domain.Constants.PcbDefaults.DefaultBoardHeightMm;

        [ObservableProperty]
        public partial string? BoardOutlinePath { get; set; }

        /// <summary>
        /// Starts at the domain's minimum clearance in millimetres, the same unit as the board
        /// size.
        /// </summary>
        [ObservableProperty]
        public partial float TraceClearance { get; set; } = Domain.Constants.PcbDefaults.MinClearanceMm;

        #endregion

        #region State Fields

        /// <summary>
        /// Two separate sources let either pending check be cancelled without touching the other.
        /// Both stay null until created.
        /// </summary>
        private CancellationTokenSource? _drcThrottleCts;
        private CancellationTokenSource? _delayedDrcCts;

        /// <summary>
        /// 2000 ms is a two-second wait. Because it is a public const, other assemblies compile the
        /// value in rather than reading it at run time.
        /// </summary>
        public const int DefaultDrcDebounceDelayMs = 2000;

        [ObservableProperty]
        public partial bool IsDrcRunning { get; set; }

        [ObservableProperty]
        public partial DrcStatus DrcStatus { get; set; }

        [ObservableProperty]
        public partial DrcCheckResult LastCheckResult { get; set; }

        [ObservableProperty]
        public partial InteractionMode InteractionMode { get; set; }

        /// <summary>
        /// These counts are stored separately from the collections. They hold whatever was last
        /// assigned, not a live `Count`.
        /// </summary>
        [ObservableProperty]
        public partial int ComponentCount { get; set; }

        [ObservableProperty]
        public partial int TraceCount { get; set; }

        [ObservableProperty]
        public partial bool IsDragging { get; set; }

        #endregion

        /// <summary>
        /// Null until a snapshot is recorded.
        /// </summary>
        private string? _lastSavedSnapshot;
    }
}
