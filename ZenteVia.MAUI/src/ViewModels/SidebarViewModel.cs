/*
 * Exposes the layout editor sidebar's footprint library, design rule check (DRC) status and file
 * commands by wrapping a MainViewModel and a footprint factory. The constructor builds the library
 * from the factory and wires commands, most of which forward to MainViewModel's own commands. It
 * then subscribes to MainViewModel's PropertyChanged to mirror the pending footprint, DRC running
 * state, DRC status and invalid trace count. LoadLibrary builds a flat list and category groups
 * that share the same item view models, and ReloadLibrary reruns it on the UI thread. Deleting a
 * custom component removes it from the factory, removes its placed instances from the canvas, then
 * reloads the library.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using SkiaSharp;

namespace ZenteVia.MAUI.ViewModels;

/// <summary>
/// 布局编辑页左侧工具栏 ViewModel。
/// 封装元器件符号选择、库查询、放置命令以及工程文件相关状态，
/// 让 MainPage.xaml 的侧栏从直接访问 MainViewModel 解耦出来。
/// </summary>
public partial class SidebarViewModel : ObservableObject
{
    /// <summary>
    /// Source of all mirrored state and target of the forwarded commands. The PropertyChanged
    /// lambda subscribed in the constructor keeps a reference to this instance.
    /// </summary>
    private readonly MainViewModel _mainViewModel;
    private readonly IFootprintFactory _footprintFactory;
    private readonly Services.IComponentEditorWindowService _componentEditorWindowService;

    #region 集合与状态属性

    /// <summary>元器件库（KiCad / 自定义 / 备用符号）</summary>
    [ObservableProperty]
    private ObservableCollection<FootprintViewModel> libraryItems = new();

    /// <summary>当前选中的元器件 Id（高亮用）</summary>
    [ObservableProperty]
    private string pendingFootprintId;

    /// <summary>
    /// These are assigned in InitializeCommands; null! only silences nullability until then, so
    /// they are unset while the constructor is still running.
    /// </summary>
    public ICommand SelectFootprintCommand { get; private set; } = null!;
    public ICommand RunDrcCommand { get; private set; } = null!;
    public ICommand ExportGerberCommand { get; private set; } = null!;
    public ICommand ExportSvgCommand { get; private set; } = null!;
    public ICommand ExportGrblCommand { get; private set; } = null!;
    public ICommand SaveProjectCommand { get; private set; } = null!;
    public ICommand LoadProjectCommand { get; private set; } = null!;
    public ICommand LoadExampleCommand { get; private set; } = null!;
    public ICommand OpenComponentEditorCommand { get; private set; } = null!;
    public ICommand DeleteCustomComponentCommand { get; private set; } = null!;

    /// <summary>元器件库按分类分组后的副本</summary>
    [ObservableProperty]
    private ObservableCollection<FootprintGroup> groupedLibraryItems = new();

    /// <summary>上次检查结果文本</summary>
    [ObservableProperty]
    private string lastCheckResult = "尚未运行设计规则检查";

    /// <summary>当前 DRC 无效走线的数量（影响导出按钮是否启用）</summary>
    [ObservableProperty]
    private int invalidTraceCount;

    /// <summary>DRC 是否运行中</summary>
    [ObservableProperty]
    private bool isDrcRunning;

    /// <summary>DRC 状态</summary>
    [ObservableProperty]
    private DrcStatus drcStatus;

    /// <summary>DRC 状态显示文本（合并任务运行中与最终结果时的计数）</summary>
    public string DrcStatusText
    {
        // The running state wins: while IsDrcRunning is true the text is "计算中", whatever the last
        // status was. For example, Fail with InvalidTraceCount 3 and not running gives "失败（3条问题）".
        // Any other status value falls through to "待检查".
        get
        {
            if (IsDrcRunning)
                return "计算中";

            return DrcStatus switch
            {
                DrcStatus.Pass => "通过",
                DrcStatus.Fail => $"失败（{InvalidTraceCount}条问题）",
                _ => "待检查",
            };
        }
    }

    #endregion

    #region 构造

    /// <summary>
    /// LoadLibrary runs before the subscription exists, so initial highlighting compares against
    /// this object's own PendingFootprintId, which has not yet been copied from MainViewModel.
    /// </summary>
    public SidebarViewModel(
        MainViewModel mainViewModel,
        IFootprintFactory footprintFactory,
        Services.IComponentEditorWindowService componentEditorWindowService)
    {
        _mainViewModel = mainViewModel;
        _footprintFactory = footprintFactory;
        _componentEditorWindowService = componentEditorWindowService;
        // 首次加载库
        LoadLibrary();
        InitializeCommands();

        // 监听 MainViewModel 的关键属性变化并同步
        _mainViewModel.PropertyChanged += (_, e) =>
        {
            // The generated setters do not notify DrcStatusText because it has no backing field,
            // so each DRC case raises it explicitly. Assigning PendingFootprintId triggers
            // OnPendingFootprintIdChanged, which refreshes the highlights.
            switch (e.PropertyName)
            {
                case nameof(MainViewModel.PendingFootprintId):
                    PendingFootprintId = _mainViewModel.PendingFootprintId;
                    break;
                case nameof(MainViewModel.IsDrcRunning):
                    IsDrcRunning = _mainViewModel.IsDrcRunning;
                    OnPropertyChanged(nameof(DrcStatusText));
                    break;
                case nameof(MainViewModel.DrcStatus):
                    DrcStatus = _mainViewModel.DrcStatus;
                    OnPropertyChanged(nameof(DrcStatusText));
                    break;
                case nameof(MainViewModel.InvalidTraceIds):
                    // Only the count is copied; the ids themselves stay on MainViewModel.
                    InvalidTraceCount = _mainViewModel.InvalidTraceIds.Count;
                    OnPropertyChanged(nameof(DrcStatusText));
                    break;
            }
        };
    }

    private void InitializeCommands()
    {
        // The command parameter, the footprint id of the bound item, goes straight to PlaceItem.
        SelectFootprintCommand = new RelayCommand<string>(PlaceItem);

        RunDrcCommand = new AsyncRelayCommand(RunDrcAsync);

        ExportGerberCommand = new AsyncRelayCommand(ExportGerberAsync);

        ExportSvgCommand = new AsyncRelayCommand(ExportSvgAsync);

        ExportGrblCommand = new AsyncRelayCommand(ExportGrblAsync);

        SaveProjectCommand = new AsyncRelayCommand(SaveProjectAsync);

        LoadProjectCommand = new AsyncRelayCommand(LoadProjectAsync);

        LoadExampleCommand = new AsyncRelayCommand(LoadExampleAsync);

        // Null or blank ids are accepted here: the editor opens with no target, and the delete
        // handler ignores them.
        OpenComponentEditorCommand = new RelayCommand<string?>(componentId => OpenComponentEditor(componentId));
        DeleteCustomComponentCommand = new RelayCommand<string?>(componentId => DeleteCustomComponent(componentId));
    }

    /// <summary>
    /// 加载元器件库（KiCad + Custom + fallback 自动合并）
    /// </summary>
    private void LoadLibrary()
    {
        // New collections are filled first and assigned whole at the end, so bindings see one
        // property change per collection instead of one per added item.
        var items = new ObservableCollection<FootprintViewModel>();
        var groups = new ObservableCollection<FootprintGroup>();
        // Category keys compare case-insensitively, so "Passive" and "passive" share one group
        // named by whichever spelling comes first. Groups keep the order in which they were first
        // seen.
        var groupMap = new Dictionary<string, FootprintGroup>(StringComparer.OrdinalIgnoreCase);
        foreach (var def in _footprintFactory.GetAll())
        {
            var isCustom = !def.IsBuiltIn;
            var vm = new FootprintViewModel(
                def.Id,
                def.Name,
                def.ShortName,
                def.IconGlyph,
                def.IconFontFamily,
                isCustom);
            // Highlighting is restored from the current pending id, so a reload keeps the visible
            // selection.
            vm.IsSelected = FootprintIdExtensions.IsSameFootprint(def.Id, PendingFootprintId);
            items.Add(vm);

            // A null, empty or whitespace category goes into "其他".
            var groupName = string.IsNullOrWhiteSpace(def.Category) ? "其他" : def.Category;
            if (!groupMap.TryGetValue(groupName, out var group))
            {
                group = new FootprintGroup(groupName);
                groupMap[groupName] = group;
                groups.Add(group);
            }

            // The same view model instance sits in both the flat list and its group, so IsSelected
            // changes made through LibraryItems also show in the grouped view.
            group.Add(vm);
        }

        LibraryItems = items;
        GroupedLibraryItems = groups;
    }

    /// <summary>
    /// 公共入口：重新加载元器件库（编辑器保存后调用）。
    /// 在 UI 线程上刷新集合，确保绑定正常更新。
    /// </summary>
    public void ReloadLibrary()
    {
        // With no running Application there is no UI dispatcher to use, so the library loads
        // directly on the calling thread.
        if (Microsoft.Maui.Controls.Application.Current == null)
        {
            LoadLibrary();
            return;
        }

        try
        {
            if (Microsoft.Maui.ApplicationModel.MainThread.IsMainThread)
            {
                LoadLibrary();
            }
            else
            {
                // Off the UI thread the load is queued and this method returns before it runs, so
                // callers cannot assume the library is updated on return.
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(LoadLibrary);
            }
        }
        catch
        {
            // If the thread check or dispatch throws, the library loads directly on the current
            // thread instead.
            LoadLibrary();
        }
    }

    /// <summary>
    /// 公共入口：根据元器件 Id 从库中获取完整定义（尺寸、Pad 等），供 Canvas 渲染。
    /// </summary>
    public ComponentDefinition? GetFootprint(string footprintId)
    {
        return _footprintFactory.GetFootprint(footprintId);
    }

    /// <summary>选中元器件变化时刷新库中各项的高亮状态</summary>
    partial void OnPendingFootprintIdChanged(string value)
    {
        // Uses the same IsSameFootprint match as LoadLibrary, so highlighting agrees after a
        // change and after a reload.
        if (LibraryItems != null)
        {
            foreach (var item in LibraryItems)
            {
                item.IsSelected = FootprintIdExtensions.IsSameFootprint(item.Id, value);
            }
        }
    }

    #endregion

    #region 命令转发

    /// <summary>选中元器件 → 转发给 MainViewModel 进入放置模式</summary>
    private void PlaceItem(string footprintId)
    {
        // Placement mode lives in MainViewModel; its PendingFootprintId change comes back through
        // the subscription and updates the highlights here.
        _mainViewModel.PlaceComponentCommand.Execute(footprintId);
    }

    /// <summary>取消当前放置</summary>
    public void CancelPlacement()
    {
        _mainViewModel.CancelPlacementCommand.Execute(null);
    }
    /// <summary>
    /// When the target is an AsyncRelayCommand, awaiting ExecuteAsync keeps this command running
    /// until the main one finishes. Otherwise Execute runs it without awaiting. The export, save
    /// and load handlers below follow the same pattern.
    /// </summary>
    private async Task RunDrcAsync()
    {
        // 如果 ViewModel 实现了 AsyncRelayCommand，直接转发
        if (_mainViewModel.RunDrcCommand is AsyncRelayCommand asyncCommand)
        {
            await asyncCommand.ExecuteAsync(null);
        }
        else
        {
            _mainViewModel.RunDrcCommand.Execute(null);
        }
    }

    private async Task ExportGerberAsync()
    {
        if (_mainViewModel.ExportGerberCommand is AsyncRelayCommand asyncCommand)
        {
            await asyncCommand.ExecuteAsync(null);
        }
        else
        {
            _mainViewModel.ExportGerberCommand.Execute(null);
        }
    }

    private async Task ExportSvgAsync()
    {
        if (_mainViewModel.ExportSvgCommand is AsyncRelayCommand asyncCommand)
        {
            await asyncCommand.ExecuteAsync(null);
        }
        else
        {
            _mainViewModel.ExportSvgCommand.Execute(null);
        }
    }

    private async Task ExportGrblAsync()
    {
        if (_mainViewModel.ExportGrblCommand is AsyncRelayCommand asyncCommand)
        {
            await asyncCommand.ExecuteAsync(null);
        }
        else
        {
            _mainViewModel.ExportGrblCommand.Execute(null);
        }
    }

    private async Task SaveProjectAsync()
    {
        if (_mainViewModel.SaveProjectCommand is AsyncRelayCommand asyncCommand)
        {
            await asyncCommand.ExecuteAsync(null);
        }
        else
        {
            _mainViewModel.SaveProjectCommand.Execute(null);
        }
    }

    private async Task LoadProjectAsync()
    {
        if (_mainViewModel.LoadProjectCommand is AsyncRelayCommand asyncCommand)
        {
            await asyncCommand.ExecuteAsync(null);
        }
        else
        {
            _mainViewModel.LoadProjectCommand.Execute(null);
        }
    }

    private async Task LoadExampleAsync()
    {
        // Always loads the fixed example id "cable-tester"; the await only satisfies the async
        // signature.
        _mainViewModel.LoadExampleProject("cable-tester");
        await Task.CompletedTask;
    }

    private void OpenComponentEditor(string? componentId)
    {
        _componentEditorWindowService.OpenEditorWindow(componentId);
        // The status message is set as soon as OpenEditorWindow returns.
        _mainViewModel.StatusMessage = string.IsNullOrWhiteSpace(componentId)
            ? "已打开器件修改器"
            : $"已打开 {componentId} 的器件修改器";
    }

    private void DeleteCustomComponent(string? componentId)
    {
        if (string.IsNullOrWhiteSpace(componentId))
        {
            return;
        }

        // The id lookup is case-insensitive. Unknown ids and built-in items both get the same
        // "custom only" message.
        var target = LibraryItems.FirstOrDefault(item => item.Id.Equals(componentId, StringComparison.OrdinalIgnoreCase));
        if (target == null || !target.IsCustom)
        {
            _mainViewModel.StatusMessage = "仅支持删除用户自定义器件";
            return;
        }

        try
        {
            // A false return from the factory is reported, and canvas instances are left
            // untouched.
            if (!_footprintFactory.DeleteComponent(componentId))
            {
                _mainViewModel.StatusMessage = $"删除失败：{componentId}";
                return;
            }

            // ToList collects the matches before any removal, so Components is not modified while
            // it is being enumerated. For example, two placed instances of the footprint are both
            // removed and the message reports 2.
            var removed = _mainViewModel.Components
                .Where(item => item.FootprintId.Equals(componentId, StringComparison.OrdinalIgnoreCase))
                .ToList();
            foreach (var item in removed)
            {
                _mainViewModel.Components.Remove(item);
            }

            // The reload may only be queued, so the status message below can appear before the
            // library list refreshes.
            ReloadLibrary();
            _mainViewModel.StatusMessage = removed.Count > 0
                ? $"已删除器件 {componentId}，并移除 {removed.Count} 个画布实例"
                : $"已删除器件 {componentId}";
        }
        catch (Exception ex)
        {
            // Exceptions from the factory or from canvas removal are shown in the status message
            // instead of escaping the command.
            _mainViewModel.StatusMessage = $"删除失败：{ex.Message}";
        }
    }

    #endregion
}
