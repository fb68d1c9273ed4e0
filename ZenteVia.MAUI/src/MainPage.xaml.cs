using System.Windows.Input;
using ZenteVia.MAUI.Services.Platform;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.MAUI;

/// <summary>
/// The main editor window: toolbar, library sidebar, board canvas, inspector, status bar and the
/// in-window modal overlay, bound to the main view model and its child view models.
/// </summary>
public partial class MainPage : ContentPage
{
    /// <summary>Data key under which a library item drag carries its footprint id to the canvas.</summary>
    public const string FootprintIdDragKey = "FootprintId";

    // Windows virtual-key codes, the codes the platform helpers report.
    private const int KeyBack = 0x08;
    private const int KeyEscape = 0x1B;
    private const int KeyDelete = 0x2E;
    private const int Key0 = 0x30;
    private const int KeyA = 0x41;
    private const int KeyD = 0x44;
    private const int KeyJ = 0x4A;
    private const int KeyO = 0x4F;
    private const int KeyR = 0x52;
    private const int KeyS = 0x53;
    private const int KeyY = 0x59;
    private const int KeyZ = 0x5A;
    private const int KeyNumpad0 = 0x60;
    private const int KeyAdd = 0x6B;
    private const int KeySubtract = 0x6D;
    private const int KeyOemPlus = 0xBB;
    private const int KeyOemMinus = 0xBD;

    // Mac hardware key codes mapped onto the virtual-key codes above.
    private static readonly Dictionary<ushort, int> MacKeyCodes = new()
    {
        [51] = KeyBack, [117] = KeyDelete, [53] = KeyEscape, [29] = Key0, [82] = KeyNumpad0,
        [0] = KeyA, [2] = KeyD, [38] = KeyJ, [31] = KeyO, [15] = KeyR, [1] = KeyS, [16] = KeyY, [6] = KeyZ,
        [69] = KeyAdd, [78] = KeySubtract, [24] = KeyOemPlus, [27] = KeyOemMinus,
    };

    private const nuint MacShiftKeyMask = 1 << 17;
    private const nuint MacCommandKeyMask = 1 << 20;

    private readonly IMainPagePlatformHelper _platformHelper = MainPagePlatformHelperFactory.Create();
    private readonly MainViewModel _viewModel;

    /// <summary>The main page that was shown last; the Mac key monitor sends its keys here.</summary>
    public static MainPage? ActiveInstance { get; private set; }

    public MainPage(MainViewModel viewModel)
    {
        _viewModel = viewModel;
        InitializeComponent();
        BindingContext = viewModel;
        ActiveInstance = this;

        Loaded += OnPageLoaded;
        Unloaded += OnPageUnloaded;
    }

    private void OnPageLoaded(object? sender, EventArgs e)
    {
        ActiveInstance = this;
        _platformHelper.ConfigureScrollView(LibraryScrollView);
        if (Window is not null)
        {
            _platformHelper.AttachKeyboardShortcuts(Window, (key, ctrl, shift) => HandleKey(key, ctrl, shift));
        }
    }

    private void OnPageUnloaded(object? sender, EventArgs e)
    {
        _platformHelper.DetachKeyboardShortcuts();
    }

    /// <summary>
    /// The keyboard map (the list the shortcuts dialog shows). key is a Windows virtual-key code;
    /// ctrl stands for Ctrl, or Command on a Mac. Returns whether the key was used.
    /// </summary>
    public bool HandleKey(int key, bool ctrl, bool shift)
    {
        var vm = _viewModel;
        if (ctrl)
        {
            return key switch
            {
                KeyZ => Execute(shift ? vm.RedoCommand : vm.UndoCommand),
                KeyY => Execute(vm.RedoCommand),
                KeyS => Execute(vm.SaveProjectCommand),
                KeyO => Execute(vm.LoadProjectCommand),
                KeyA => Execute(vm.SelectAllCommand),
                KeyD => Execute(vm.DuplicateSelectedCommand),
                _ => false,
            };
        }

        switch (key)
        {
            case KeyDelete:
            case KeyBack:
                return Execute(vm.DeleteSelectedCommand);
            case KeyEscape:
                return Execute(vm.IsPlacingComponent ? vm.CancelPlacementCommand
                    : vm.IsRouting ? vm.CancelRoutingCommand
                    : vm.ClearSelectionCommand);
            case KeyAdd:
            case KeyOemPlus:
                return Execute(vm.ZoomInCommand);
            case KeySubtract:
            case KeyOemMinus:
                return Execute(vm.ZoomOutCommand);
            case Key0:
            case KeyNumpad0:
                return Execute(vm.ResetViewCommand);
            case KeyR:
                // The same 90-degree step the toolbar's rotate button sends.
                return Execute(vm.RotateSelectedCommand, 90f);
            case KeyJ:
                return vm.InspectorViewModel is { IsJunctionSelected: true } inspector
                    && Execute(inspector.CycleJunctionTypeCommand);
            default:
                return false;
        }
    }

    /// <summary>
    /// Keys from the Mac key monitor (hardware key code and native modifier flags).
    /// </summary>
    public bool HandleMacKeyDown(ushort keyCode, nuint modifierFlags)
    {
        return MacKeyCodes.TryGetValue(keyCode, out var key)
            && HandleKey(key, (modifierFlags & MacCommandKeyMask) != 0, (modifierFlags & MacShiftKeyMask) != 0);
    }

    private static bool Execute(ICommand command, object? parameter = null)
    {
        if (!command.CanExecute(parameter))
        {
            return false;
        }

        command.Execute(parameter);
        return true;
    }

    private void OnLibraryItemPointerEntered(object? sender, PointerEventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is FootprintViewModel item)
        {
            item.IsHovered = true;
        }
    }

    private void OnLibraryItemPointerExited(object? sender, PointerEventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is FootprintViewModel item)
        {
            item.IsHovered = false;
        }
    }

    /// <summary>
    /// A library item dragged onto the board carries its footprint id; PCBCanvasView places it
    /// where it is dropped.
    /// </summary>
    private void OnLibraryItemDragStarting(object? sender, DragStartingEventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is FootprintViewModel item)
        {
            e.Data.Properties[FootprintIdDragKey] = item.Id;
            _platformHelper.SetDragPreviewInvisible(e);
        }
    }
}
