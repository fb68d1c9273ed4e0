/*
 * Backs the board editor's in-app modal and its popup windows. Board, grid and design-rule-check
 * (DRC) values are read from and written to MainViewModel and the ToolbarViewModel it exposes, so
 * this class keeps no copies of them. Setters push changes through and raise notifications on the
 * wrapper properties. The class also listens to MainViewModel and to the current toolbar, so views
 * bound here refresh when the values change elsewhere. Show methods either set one visibility flag
 * plus the title and size and raise MainViewModel.IsModalVisible, or open a separate popup window
 * and close the in-app modal.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using ZenteVia.Application.Services;
using ZenteVia.MAUI.Services;
using ZenteVia.MAUI.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;

namespace ZenteVia.MAUI.ViewModels;

public partial class ModalViewModel : ObservableObject
{
    /// <summary>
    /// Holds the board settings, DRC state, commands and toolbar that this class wraps; most
    /// members here read straight through to it.
    /// </summary>
    private readonly MainViewModel mainViewModel;
    private readonly IComponentEditorWindowService componentEditorWindowService;
    private readonly IPopupWindowService popupWindowService;
    private readonly IServiceProvider services;
    /// <summary>
    /// The toolbar instance currently subscribed to. It is kept so the handler can be detached when
    /// MainViewModel swaps its toolbar, and it is null while none is attached.
    /// </summary>
    private ToolbarViewModel? toolbarViewModel;

    /// <summary>
    /// The show methods clear every flag through CloseAllModals before setting one, so from here at
    /// most one dialog template is marked visible at a time.
    /// </summary>
    [ObservableProperty]
    private bool isComponentLibraryVisible;

    [ObservableProperty]
    private bool isKeyboardShortcutsVisible;

    [ObservableProperty]
    private bool isSettingsVisible;

    [ObservableProperty]
    private bool isExportDialogVisible;

    [ObservableProperty]
    private bool isAboutDialogVisible;

    [ObservableProperty]
    private bool isDrcReportVisible;

    /// <summary>
    /// Reset to Strings.None whenever the modal is closed.
    /// </summary>
    [ObservableProperty]
    private string modalTitle = Strings.None;

    [ObservableProperty]
    private object? modalContent;

    /// <summary>
    /// The show methods overwrite the width and height for each dialog; 520 applies only until the
    /// first one opens.
    /// </summary>
    [ObservableProperty]
    private double modalWidth = 520;

    [ObservableProperty]
    private double modalHeight = 520;

    /// <summary>
    /// Writes below a 0.001 difference are ignored, which avoids notification loops from float
    /// round-trips through bound editors. For example, with a current value of 0.2, setting 0.2005
    /// differs by 0.0005, so nothing is written or raised.
    /// </summary>
    public float TraceClearance
    {
        get => mainViewModel.TraceClearance;
        set
        {
            if (Math.Abs(mainViewModel.TraceClearance - value) < 0.001f)
            {
                return;
            }

            mainViewModel.TraceClearance = value;
            OnPropertyChanged(nameof(TraceClearance));
            OnPropertyChanged(nameof(BoardElementSummary));
        }
    }

    /// <summary>
    /// Follows the same tolerance pattern. When MainViewModel raises its own BoardWidth change, the
    /// handler raises BoardWidth here as well.
    /// </summary>
    public float BoardWidth
    {
        get => mainViewModel.BoardWidth;
        set
        {
            if (Math.Abs(mainViewModel.BoardWidth - value) < 0.001f)
            {
                return;
            }

            mainViewModel.BoardWidth = value;
            OnPropertyChanged(nameof(BoardWidth));
        }
    }

    public float BoardHeight
    {
        get => mainViewModel.BoardHeight;
        set
        {
            if (Math.Abs(mainViewModel.BoardHeight - value) < 0.001f)
            {
                return;
            }

            mainViewModel.BoardHeight = value;
            OnPropertyChanged(nameof(BoardHeight));
        }
    }

    /// <summary>
    /// True when the outline path is neither null nor empty; it is refreshed by the handler when
    /// MainViewModel reports BoardOutlinePath.
    /// </summary>
    public bool HasBoardOutlinePath => !string.IsNullOrEmpty(mainViewModel.BoardOutlinePath);

    /// <summary>
    /// Without a toolbar the getter reports 25.4 and the setter discards the value, so a bound
    /// control reads back 25.4 until a toolbar is attached.
    /// </summary>
    public float GridSize
    {
        get => mainViewModel.ToolbarViewModel?.GridSize ?? 25.4f;
        set
        {
            if (mainViewModel.ToolbarViewModel is null || Math.Abs(mainViewModel.ToolbarViewModel.GridSize - value) < 0.001f)
            {
                return;
            }

            mainViewModel.ToolbarViewModel.GridSize = value;
            OnPropertyChanged(nameof(GridSize));
        }
    }

    /// <summary>
    /// Like GridSize, this defaults to true and drops writes while MainViewModel has no toolbar.
    /// </summary>
    public bool IsGridVisible
    {
        get => mainViewModel.ToolbarViewModel?.IsGridVisible ?? true;
        set
        {
            if (mainViewModel.ToolbarViewModel is null || mainViewModel.ToolbarViewModel.IsGridVisible == value)
            {
                return;
            }

            mainViewModel.ToolbarViewModel.IsGridVisible = value;
            OnPropertyChanged(nameof(IsGridVisible));
        }
    }

    public bool IsGridSnapped
    {
        get => mainViewModel.ToolbarViewModel?.IsGridSnapped ?? true;
        set
        {
            if (mainViewModel.ToolbarViewModel is null || mainViewModel.ToolbarViewModel.IsGridSnapped == value)
            {
                return;
            }

            mainViewModel.ToolbarViewModel.IsGridSnapped = value;
            OnPropertyChanged(nameof(IsGridSnapped));
        }
    }

    /// <summary>
    /// Returns a fresh empty collection on each read while no toolbar exists; otherwise it returns
    /// the toolbar's own collection.
    /// </summary>
    public ObservableCollection<float> GridSizeOptions => mainViewModel.ToolbarViewModel?.GridSizeOptions ?? [];

    /// <summary>
    /// Commands are built before the subscriptions, so every command property is non-null by the
    /// time a view can bind. The toolbar is attached last so the current instance gets its handler.
    /// </summary>
    public ModalViewModel(
        MainViewModel mainViewModel,
        IComponentEditorWindowService componentEditorWindowService,
        IPopupWindowService popupWindowService,
        IServiceProvider services)
    {
        this.mainViewModel = mainViewModel;
        this.componentEditorWindowService = componentEditorWindowService;
        this.popupWindowService = popupWindowService;
        this.services = services;

        InitializeCommands();

        this.mainViewModel.PropertyChanged += MainViewModel_PropertyChanged;
        AttachToolbarViewModel();
    }

    /// <summary>
    /// Re-raises this class's wrapper properties from MainViewModel changes. Any change to the
    /// component, trace, DRC or clearance members refreshes all DRC-derived text and the element
    /// counts together. Board size and outline map one to one, and a toolbar swap moves the
    /// subscription.
    /// </summary>
    private void MainViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(MainViewModel.Components) or nameof(MainViewModel.Traces) or nameof(MainViewModel.DrcStatus)
            or nameof(MainViewModel.DrcMessages) or nameof(MainViewModel.IsDrcRunning) or nameof(MainViewModel.TraceClearance))
        {
            OnPropertyChanged(nameof(DrcStatus));
            OnPropertyChanged(nameof(DrcMessages));
            OnPropertyChanged(nameof(DrcIssueSummary));
            OnPropertyChanged(nameof(DrcSummary));
            OnPropertyChanged(nameof(TraceClearance));
            OnPropertyChanged(nameof(BoardElementSummary));
        }

        if (e.PropertyName == nameof(MainViewModel.TraceClearance))
        {
            OnPropertyChanged(nameof(TraceClearance));
        }

        if (e.PropertyName == nameof(MainViewModel.BoardWidth))
        {
            OnPropertyChanged(nameof(BoardWidth));
        }

        if (e.PropertyName == nameof(MainViewModel.BoardHeight))
        {
            OnPropertyChanged(nameof(BoardHeight));
        }

        if (e.PropertyName == nameof(MainViewModel.BoardOutlinePath))
        {
            OnPropertyChanged(nameof(HasBoardOutlinePath));
        }

        // The grid values now come from a different instance, so all four grid properties are
        // raised after re-subscribing.
        if (e.PropertyName == nameof(MainViewModel.ToolbarViewModel))
        {
            AttachToolbarViewModel();
            NotifyGridSettingsChanged();
        }
    }

    /// <summary>
    /// The ReferenceEquals guard makes repeated calls harmless: the same toolbar is never
    /// subscribed twice. The old handler is removed before the new one is added, and a null toolbar
    /// leaves no subscription.
    /// </summary>
    private void AttachToolbarViewModel()
    {
        if (ReferenceEquals(toolbarViewModel, mainViewModel.ToolbarViewModel))
        {
            return;
        }

        if (toolbarViewModel is not null)
        {
            toolbarViewModel.PropertyChanged -= ToolbarViewModel_PropertyChanged;
        }

        toolbarViewModel = mainViewModel.ToolbarViewModel;
        if (toolbarViewModel is not null)
        {
            toolbarViewModel.PropertyChanged += ToolbarViewModel_PropertyChanged;
        }
    }

    /// <summary>
    /// Only the three grid settings are relayed; GridSizeOptions is raised alongside them.
    /// </summary>
    private void ToolbarViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(ToolbarViewModel.GridSize) or nameof(ToolbarViewModel.IsGridVisible) or nameof(ToolbarViewModel.IsGridSnapped))
        {
            NotifyGridSettingsChanged();
        }
    }

    private void NotifyGridSettingsChanged()
    {
        OnPropertyChanged(nameof(GridSize));
        OnPropertyChanged(nameof(IsGridVisible));
        OnPropertyChanged(nameof(IsGridSnapped));
        OnPropertyChanged(nameof(GridSizeOptions));
    }

    /// <summary>
    /// Delegates whose work awaits MainViewModel use AsyncRelayCommand; the rest are plain
    /// RelayCommand.
    /// </summary>
    private void InitializeCommands()
    {
        CloseModalCommand = new RelayCommand(CloseModal);
        ShowComponentLibraryCommand = new RelayCommand(ShowComponentLibrary);
        ShowKeyboardShortcutsCommand = new RelayCommand(ShowKeyboardShortcuts);
        ShowSettingsCommand = new RelayCommand(ShowSettings);
        ShowExportDialogCommand = new RelayCommand(ShowExportDialog);
        ShowAboutDialogCommand = new RelayCommand(ShowAboutDialog);
        ShowDrcReportCommand = new RelayCommand(ShowDrcReport);
        ShowComponentEditorCommand = new RelayCommand(ShowComponentEditor);
        RunDrcCommand = new AsyncRelayCommand(RunDrcAsync);
        ClearViolationsCommand = new RelayCommand(ClearViolations);
        ExportSvgCommand = new AsyncRelayCommand(ExportSvgAsync);
        ExportGerberCommand = new AsyncRelayCommand(ExportGerberAsync);
        ExportGrblCommand = new AsyncRelayCommand(ExportGrblAsync);
        UploadBoardOutlineCommand = new AsyncRelayCommand(UploadBoardOutlineAsync);
        ClearBoardOutlineCommand = new RelayCommand(ClearBoardOutline);
    }

    /// <summary>
    /// The null! initializers only satisfy nullable analysis; the real values are assigned by
    /// InitializeCommands from the constructor.
    /// </summary>
    public ICommand CloseModalCommand { get; private set; } = null!;

    public ICommand ShowComponentLibraryCommand { get; private set; } = null!;

    public ICommand ShowKeyboardShortcutsCommand { get; private set; } = null!;

    public ICommand ShowSettingsCommand { get; private set; } = null!;

    public ICommand ShowExportDialogCommand { get; private set; } = null!;

    public ICommand ShowAboutDialogCommand { get; private set; } = null!;

    public ICommand ShowDrcReportCommand { get; private set; } = null!;

    public ICommand ShowComponentEditorCommand { get; private set; } = null!;

    public ICommand RunDrcCommand { get; private set; } = null!;

    public ICommand ClearViolationsCommand { get; private set; } = null!;

    public ICommand ExportSvgCommand { get; private set; } = null!;

    public ICommand ExportGerberCommand { get; private set; } = null!;

    public ICommand ExportGrblCommand { get; private set; } = null!;

    public ICommand UploadBoardOutlineCommand { get; private set; } = null!;

    public ICommand ClearBoardOutlineCommand { get; private set; } = null!;

    /// <summary>
    /// Closes the modal before exporting. If MainViewModel's command is an AsyncRelayCommand, it is
    /// awaited so this command's task covers the whole export. Otherwise Execute is called with no
    /// way to await it. Gerber, GRBL, outline upload and DRC follow the same pattern.
    /// </summary>
    private async Task ExportSvgAsync()
    {
        CloseModal();
        if (mainViewModel.ExportSvgCommand is AsyncRelayCommand asyncCommand)
        {
            await asyncCommand.ExecuteAsync(null);
        }
        else
        {
            mainViewModel.ExportSvgCommand.Execute(null);
        }
    }

    /// <summary>
    /// Unlike the export methods, this leaves the modal open.
    /// </summary>
    private async Task UploadBoardOutlineAsync()
    {
        if (mainViewModel.UploadBoardOutlineCommand is AsyncRelayCommand asyncCommand)
        {
            await asyncCommand.ExecuteAsync(null);
        }
        else
        {
            mainViewModel.UploadBoardOutlineCommand.Execute(null);
        }
    }

    /// <summary>
    /// No local notification is raised here; HasBoardOutlinePath updates only when MainViewModel
    /// reports BoardOutlinePath.
    /// </summary>
    private void ClearBoardOutline()
    {
        mainViewModel.ClearBoardOutlineCommand.Execute(null);
    }

    private async Task ExportGerberAsync()
    {
        CloseModal();
        if (mainViewModel.ExportGerberCommand is AsyncRelayCommand asyncCommand)
        {
            await asyncCommand.ExecuteAsync(null);
        }
        else
        {
            mainViewModel.ExportGerberCommand.Execute(null);
        }
    }

    private async Task ExportGrblAsync()
    {
        CloseModal();
        if (mainViewModel.ExportGrblCommand is AsyncRelayCommand asyncCommand)
        {
            await asyncCommand.ExecuteAsync(null);
        }
        else
        {
            mainViewModel.ExportGrblCommand.Execute(null);
        }
    }

    /// <summary>
    /// On platforms other than Windows this opens the component editor window instead. On Windows
    /// it shows the in-app library modal at 560 by 520.
    /// </summary>
    public void ShowComponentLibrary()
    {
        if (!OperatingSystem.IsWindows())
        {
            ShowComponentEditor();
            return;
        }

        CloseAllModals();
        IsComponentLibraryVisible = true;
        ModalTitle = Strings.ComponentLibrary;
        ModalWidth = 560;
        ModalHeight = 520;
        mainViewModel.IsModalVisible = true;
    }

    /// <summary>
    /// GetRequiredService throws if ShortcutsPage is not registered. The popup opens before
    /// CloseModal hides any in-app dialog.
    /// </summary>
    public void ShowKeyboardShortcuts()
    {
        var page = services.GetRequiredService<ShortcutsPage>();
        popupWindowService.OpenWindow(page, Strings.ShortcutsTitle, 400, 500);
        CloseModal();
    }

    /// <summary>
    /// The page is constructed with this instance rather than resolved, so its bindings go through
    /// this class's forwarding properties.
    /// </summary>
    public void ShowSettings()
    {
        var page = new SettingsPage(this);
        popupWindowService.OpenWindow(page, Strings.SettingsTitle, 400, 480);
        CloseModal();
    }

    /// <summary>
    /// Stays in-app, unlike the popup-based dialogs, and keeps the overlay up through
    /// MainViewModel.IsModalVisible.
    /// </summary>
    public void ShowExportDialog()
    {
        CloseAllModals();
        IsExportDialogVisible = true;
        ModalTitle = Strings.Export;
        ModalWidth = 560;
        ModalHeight = 520;
        mainViewModel.IsModalVisible = true;
    }

    public void ShowAboutDialog()
    {
        var page = services.GetRequiredService<AboutPage>();
        popupWindowService.OpenWindow(page, Strings.About, 420, 420);
        CloseModal();
    }

    /// <summary>
    /// Opens the report as a 760 by 560 popup; its content binds to the DRC properties below.
    /// </summary>
    public void ShowDrcReport()
    {
        var page = services.GetRequiredService<DrcCheckPage>();
        popupWindowService.OpenWindow(page, Strings.DrcCheckReport, 760, 560);
        CloseModal();
    }

    /// <summary>
    /// Passes null to the editor window service and then closes any in-app modal.
    /// </summary>
    public void ShowComponentEditor()
    {
        componentEditorWindowService.OpenEditorWindow(null);
        CloseModal();
    }

    /// <summary>
    /// Clears every flag, hides the overlay and restores the empty title.
    /// </summary>
    private void CloseModal()
    {
        CloseAllModals();
        mainViewModel.IsModalVisible = false;
        ModalTitle = Strings.None;
        ModalContent = null;
    }

    /// <summary>
    /// Does not touch MainViewModel.IsModalVisible, so callers that switch to another dialog keep
    /// the overlay showing.
    /// </summary>
    private void CloseAllModals()
    {
        ModalContent = null;
        IsComponentLibraryVisible = false;
        IsKeyboardShortcutsVisible = false;
        IsSettingsVisible = false;
        IsExportDialogVisible = false;
        IsAboutDialogVisible = false;
        IsDrcReportVisible = false;
    }

    /// <summary>
    /// The caller's markVisible callback sets the one flag to show. The status message is the
    /// ModalOpened text followed directly by the title.
    /// </summary>
    private void OpenModal(string title, double width, double height, Action markVisible)
    {
        CloseAllModals();
        ModalTitle = title;
        ModalWidth = width;
        ModalHeight = height;
        markVisible();
        mainViewModel.StatusMessage = $"{Strings.ModalOpened}{title}";
        mainViewModel.IsModalVisible = true;
    }

    /// <summary>
    /// Notifies after the run, so when the command is awaited, bound summaries reflect the finished
    /// check. The MainViewModel handler also re-raises them as its DRC members change.
    /// </summary>
    private async Task RunDrcAsync()
    {
        if (mainViewModel.RunDrcCommand is AsyncRelayCommand asyncCommand)
        {
            await asyncCommand.ExecuteAsync(null);
        }
        else
        {
            mainViewModel.RunDrcCommand.Execute(null);
        }

        NotifyDrcStateChanged();
    }

    /// <summary>
    /// Raises the DRC text right after clearing, without waiting for MainViewModel to report the
    /// change.
    /// </summary>
    private void ClearViolations()
    {
        mainViewModel.ClearViolationsCommand.Execute(null);
        NotifyDrcStateChanged();
    }

    private void NotifyDrcStateChanged()
    {
        OnPropertyChanged(nameof(DrcStatus));
        OnPropertyChanged(nameof(DrcMessages));
        OnPropertyChanged(nameof(DrcIssueSummary));
        OnPropertyChanged(nameof(DrcSummary));
        OnPropertyChanged(nameof(BoardElementSummary));
    }

    /// <summary>
    /// Builds a new collection on every read, so each binding gets its own instance. Entry order is
    /// display order.
    /// </summary>
    public ObservableCollection<KeyboardShortcut> KeyboardShortcuts =>
        new()
        {
            new(Strings.ShortcutDrawTraceKey, Strings.DrawTrace),
            new(Strings.ShortcutPlaceComponentKey, Strings.PlaceComponent),
            new(Strings.ShortcutSelectKey, Strings.Select),
            new(Strings.ShortcutGBackKey, Strings.ShortcutGBackDescription),
            new(Strings.ShortcutShiftGKey, Strings.ShortcutShiftGLabel),
            new(Strings.ShortcutSpaceKey, Strings.ShortcutSpaceDescription),
            new(Strings.ShortcutTabKey, Strings.ShortcutTabDescription),
            new(Strings.ShortcutShiftTabKey, Strings.ShortcutShiftTabDescription),
            new(Strings.ShortcutEnterKey, Strings.ShortcutEnterDescription),
            new(Strings.ShortcutEscEnterKey, Strings.TwoPointMode),
            new(Strings.ShortcutEscDisplayKey, Strings.ShortcutEscDisplayDescription),
            new(Strings.ShortcutCtrlSpaceKey, Strings.ShortcutCtrlSpaceLabel),
            new(Strings.ShortcutCtrlCKey, Strings.ShortcutCtrlCDescription),
            new(Strings.ShortcutCtrlVKey, Strings.ShortcutCtrlVDescription),
            new(Strings.ShortcutCtrlSKey, Strings.ExportSvg),
            new(Strings.ShortcutCtrlOKey, Strings.ShortcutCtrlODescription),
            new(Strings.ShortcutCtrlDKey, Strings.ShortcutCtrlDDescription),
            new(Strings.ShortcutCtrlVSingleKey, Strings.ShortcutCtrlVSingleDescription),
            new(Strings.ShortcutDeleteKey, Strings.ShortcutDeleteDescription),
            new(Strings.ShortcutExportSvgAltKey, Strings.ExportSvg),
            new(Strings.ShortcutMiscKey, Strings.ShortcutMiscDescription),
        };

    public DrcStatus DrcStatus => mainViewModel.DrcStatus;

    public ObservableCollection<string> DrcMessages => mainViewModel.DrcMessages;

    /// <summary>
    /// While a check runs this shows the checking text; otherwise it shows the enum name from
    /// ToString, for example DrcStatus.Pass gives "Pass".
    /// </summary>
    public string DrcSummary => mainViewModel.IsDrcRunning ? Strings.DrcChecking : mainViewModel.DrcStatus.ToString();

    /// <summary>
    /// A Pass status shows the no-violations text whatever the message count. Otherwise the count
    /// is used: one message gives "1 violation", three give "3 violations", and a non-Pass status
    /// with no messages gives "0 violations".
    /// </summary>
    public string DrcIssueSummary => mainViewModel.DrcStatus switch
    {
        DrcStatus.Pass => Strings.NoViolations,
        _ when mainViewModel.DrcMessages.Count == 1 => "1 violation",
        _ => $"{mainViewModel.DrcMessages.Count} violations"
    };

    /// <summary>
    /// For example, 12 components and 30 traces give "12 components • 30 traces".
    /// </summary>
    public string BoardElementSummary => $"{mainViewModel.Components.Count} components • {mainViewModel.Traces.Count} traces";

    public string DrcFooterText => Strings.PerformanceOptimized;

    /// <summary>
    /// Reads the version from MAUI's AppInfo on each get and appends it to the localized prefix.
    /// </summary>
    public string AppVersionText => Strings.VersionPrefix + AppInfo.Current.VersionString;

    /// <summary>
    /// Creates a new list of seven title and detail pairs on every read, listing the checks shown
    /// in the DRC report.
    /// </summary>
    public ObservableCollection<DrcCheckItem> DrcChecks =>
        new()
        {
            new(Strings.DrcCheckTraceClearance, Strings.DrcCheckTraceClearanceDetail),
            new(Strings.DrcCheckComponentOverlap, Strings.DrcCheckComponentOverlapDetail),
            new(Strings.DrcCheckBoundsValidation, Strings.DrcCheckBoundsValidationDetail),
            new(Strings.DrcCheckPinConnectivity, Strings.DrcCheckPinConnectivityDetail),
            new(Strings.DrcCheckDuplicateDesignators, Strings.DrcCheckDuplicateDesignatorsDetail),
            new(Strings.DrcCheckDanglingTraces, Strings.DrcCheckDanglingTracesDetail),
            new(Strings.DrcCheckShortedNets, Strings.DrcCheckShortedNetsDetail),
        };
}
