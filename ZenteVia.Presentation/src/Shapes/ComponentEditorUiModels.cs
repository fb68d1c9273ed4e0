/*
 * Models the editor toolbar. Each button carries fixed tool metadata and a command plus an
 * observable active flag for highlighting the current tool, and each section groups buttons under
 * a title.
 */
using System.Collections.Generic;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZenteVia.Presentation.Shapes;

public partial class ComponentEditorToolButton : ObservableObject
{
    public string ToolName { get; }
    public string Section { get; }
    public string Icon { get; }
    public string ToolTip { get; }
    public ICommand Command { get; }

    /// <summary>
    /// The CommunityToolkit source generator turns this field into a public IsActive property that
    /// raises change notifications, so the view updates when the active tool changes.
    /// </summary>
    [ObservableProperty]
    private bool isActive;

    public ComponentEditorToolButton(string toolName, string section, string icon, string toolTip, ICommand command)
    {
        ToolName = toolName;
        Section = section;
        Icon = icon;
        ToolTip = toolTip;
        Command = command;
    }
}

public sealed class ComponentEditorToolSection
{
    public string Title { get; }
    public IReadOnlyList<ComponentEditorToolButton> Buttons { get; }

    public ComponentEditorToolSection(string title, IReadOnlyList<ComponentEditorToolButton> buttons)
    {
        Title = title;
        Buttons = buttons;
    }
}
