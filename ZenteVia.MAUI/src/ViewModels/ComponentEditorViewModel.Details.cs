/*
 * Supplies the fixed string lists the editor's pickers bind to; each collection is created once
 * per view model and exposed through a getter-only property, though its items can still be
 * changed.
 */
using System.Collections.ObjectModel;
using ZenteVia.Domain.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ZenteVia.MAUI.ViewModels;

public partial class ComponentEditorViewModel
{
    /// <summary>
    /// Picker lists in display order. PlaceShape switches on these same tool constants.
    /// </summary>
    public ObservableCollection<string> ToolOptions { get; } = [ToolBodyRect, ToolBodyCircle, ToolBodyCutCircle, ToolSmdPad, ToolThtHole, ToolLine, ToolCurve, ToolIcNotch, ToolNamePlaceholder];
    /// <summary>
    /// Entries are the OutlineModel constants themselves, so a selected outline string compares
    /// equal to those constants.
    /// </summary>
    public ObservableCollection<string> OutlineOptions { get; } = [OutlineModel.Rectangle, OutlineModel.Circle, OutlineModel.CutCircle, OutlineModel.IcNotch];
    /// <summary>
    /// Holds exactly two entries, with OptionTH first and OptionSMD second.
    /// </summary>
    public ObservableCollection<string> MountTypeOptions { get; } = [OptionTH, OptionSMD];
}
