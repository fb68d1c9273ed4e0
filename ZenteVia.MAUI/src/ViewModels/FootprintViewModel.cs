using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZenteVia.MAUI.ViewModels;

/// <summary>
/// ViewModel for a footprint (standard or custom).
/// </summary>
public partial class FootprintViewModel : ObservableObject
{
    /// <summary>
    /// Initialise un nouveau ViewModel de footprint.
    /// </summary>
    /// <param name="id">Identifiant du footprint.</param>
    /// <param name="name">Nom affiché du footprint.</param>
    /// <param name="shortName">Nom court pour l'affichage.</param>
    /// <param name="iconGlyph">Glyphe pour l'icône.</param>
    /// <param name="iconFontFamily">Police d'icône.</param>
    /// <param name="isCustom">Indique si c'est un footprint personnalisé.</param>
    public FootprintViewModel(
        string id,
        string name,
        string shortName,
        string iconGlyph,
        string iconFontFamily,
        bool isCustom = false)
    {
        Id = id;
        Name = name;
        ShortName = shortName;
        IconGlyph = iconGlyph;
        IconFontFamily = iconFontFamily;
        // No argument is checked for null. IsCustom cannot change after initialisation, so
        // ShowActions varies only with IsHovered.
        IsCustom = isCustom;
    }

    /// <summary>
    /// Identifiant du footprint.
    /// </summary>
    public string Id { get; init; }

    /// <summary>
    /// Nom affiché du footprint.
    /// </summary>
    public string Name { get; init; }

    /// <summary>
    /// Nom court pour l'affichage.
    /// </summary>
    public string ShortName { get; init; }

    /// <summary>
    /// Glyphe pour l'icône.
    /// </summary>
    public string IconGlyph { get; init; }

    /// <summary>
    /// Police d'icône.
    /// </summary>
    public string IconFontFamily { get; init; }

    /// <summary>
    /// Indique si c'est un footprint personnalisé.
    /// </summary>
    public bool IsCustom { get; init; }

    /// <summary>
    /// Hover state for showing edit/delete actions.
    /// </summary>
    [ObservableProperty]
    public partial bool IsHovered { get; set; }

    /// <summary>
    /// The toolkit calls this only when IsHovered actually changes to a different value.
    /// </summary>
    partial void OnIsHoveredChanged(bool value)
    {
        // ShowActions is computed from IsHovered and has no backing field, so no change
        // notification is raised for it automatically. Without this line, bindings to ShowActions
        // would not update when the pointer enters or leaves.
        OnPropertyChanged(nameof(ShowActions));
    }

    /// <summary>
    /// Selection state for library items.
    /// </summary>
    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    /// <summary>
    /// Indique si les actions (édition, suppression) doivent être affichées.
    /// </summary>
    public bool ShowActions => IsCustom && IsHovered;
}

/// <summary>
/// Groups footprints by category.
/// </summary>
public class FootprintGroup : ObservableCollection<FootprintViewModel>
{
    /// <summary>
    /// Initialise un nouveau groupe de footprints.
    /// </summary>
    /// <param name="name">Nom du groupe.</param>
    public FootprintGroup(string name)
    {
        // Name is read-only and raises no change notification. Items returns this same group, so
        // binding to either sees the same items.
        this.Name = name;
    }

    /// <summary>
    /// Nom du groupe.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Collection d'éléments du groupe.
    /// </summary>
    public ObservableCollection<FootprintViewModel> Items => this;
}
