/*
 * Hosts the component editor view as a Shell page: the constructor wires events from the owned
 * text editor, key picker and hosted view, and each navigation to the page takes the view model
 * from the hosted view and replaces the back button with one that cancels before leaving.
 */
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;
using Microsoft.Maui.Controls;

namespace ZenteVia.MAUI.Views;

/// <summary>
/// Standalone page wrapping <see cref="ComponentEditorView"/>.
/// </summary>
public partial class ComponentEditorPage : ContentPage, System.IDisposable
{
    /// <summary>Gets the hosted editor view.</summary>
    public ComponentEditorView EditorView => EditorViewContent;

    /// <summary>
    /// Stays null until the first navigation to the page.
    /// </summary>
    private ComponentEditorViewModel? _viewModel;

    /// <summary>
    /// Initializes a new instance of <see cref="ComponentEditorPage"/>.
    /// </summary>
    public ComponentEditorPage()
    {
        // Must run first, because the named controls used below exist only after the markup is
        // loaded.
        InitializeComponent();
        AnnotationModeSelector.SelectionChanged += OnAnnotationModeSelectionChanged;
        OwnedTextEditor.ViewModel = new ComponentTextEditorViewModel();
        OwnedTextEditor.AnnotationEditRequested += OnOwnedTextEditorEditRequested;
        OwnedTextEditor.DropKeyRequested += OnKeyboardDropKeyRequested;
        OwnedTextEditor.TypedPortRemovalRequested += OnOwnedTextEditorTypedPortRemovalRequested;
        OwnedTextEditor.SelectionChanged += OnOwnedTextEditorSelectionChanged;
        OwnedTextEditor.CompactPortsPanelRequested += OnOwnedTextEditorCompactPortsPanelRequested;
        OwnedTextEditor.ExpandPortsPanelRequested += OnOwnedTextEditorExpandPortsPanelRequested;
        OwnedKeyPicker.PickerClosed += OnOwnedKeyPickerClosed;
        EditorViewContent.PropertyChanged += OnEditorViewContentPropertyChanged;
    }

    /// <summary>
    /// Called when navigated to; takes the ViewModel from the hosted editor view.
    /// </summary>
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // Read here rather than in the constructor, and may still be null if the hosted view has
        // none.
        _viewModel = EditorViewContent.ViewModel;
        EnsureOwnedEditorState();
        // A null view model compares unequal to KeyPicker, so false is passed.
        UpdateOwnedKeyPickerHost(_viewModel?.ActiveOwnedEditorKind == ComponentOwnedEditorKind.KeyPicker);

        Shell.SetBackButtonBehavior(this, new BackButtonBehavior
        {
            Command = new Command(async () =>
            {
                // Cancel is awaited before navigating up so it completes first.
                if (_viewModel is not null)
                {
                    await _viewModel.CancelCommand.ExecuteAsync(null);
                }

                await Shell.Current.GoToAsync("..");
            })
        });
    }
}
