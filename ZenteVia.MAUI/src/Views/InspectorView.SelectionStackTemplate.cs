/*
 * Builds the row template for the inspector's selection stack, where each row shows a
 * SelectionStackItem's icon, text fields and a delete button. Row taps and the delete button send
 * the item's Id to commands on the inspector's view model, while pointer enter and exit forward
 * hover state to that same view model.
 */
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;
using Microsoft.Maui.Controls;
using System;

namespace ZenteVia.MAUI.Views
{
    public partial class InspectorView : ContentView
    {
        /// <summary>
        /// Null when the BindingContext is not an InspectorViewModel, so the hover handlers below
        /// then do nothing.
        /// </summary>
        public InspectorViewModel? ViewModel => BindingContext as InspectorViewModel;
        private DataTemplate CreateSelectionStackItemTemplate()
        {
            // The factory runs once per realized row, so each row gets its own controls,
            // recognizers and closures.
            return new DataTemplate(() =>
            {
                var isolateTap = new TapGestureRecognizer();
                // The source is the view, because the row's own binding context is a
                // SelectionStackItem, which holds no commands.
                isolateTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewModel.IsolateItemCommand", source: this));
                // With no source, the parameter binds to the row's item, so tapping the row whose
                // item has Id 7 runs IsolateItemCommand with 7.
                isolateTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(SelectionStackItem.Id)));

                var iconLabel = new Label();
                iconLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(SelectionStackItem.Color)));
                iconLabel.SetBinding(Label.TextProperty, new Binding(nameof(SelectionStackItem.Icon)));

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(SelectionStackItem.Name)));

                var typeLabel = new Label();
                typeLabel.SetBinding(Label.TextProperty, new Binding(nameof(SelectionStackItem.Type)));

                var descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, new Binding(nameof(SelectionStackItem.Description)));

                var detailsLabel = new Label();
                detailsLabel.SetBinding(Label.TextProperty, new Binding(nameof(SelectionStackItem.Details)));

                var deleteButton = new Button { Text = "×" };
                deleteButton.SetBinding(Button.CommandProperty, new Binding("ViewModel.DeleteItemCommand", source: this));
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding(nameof(SelectionStackItem.Id)));

                var textStack = new VerticalStackLayout
                {
                    Children = { nameLabel, typeLabel, descriptionLabel, detailsLabel }
                };

                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto)
                    }
                };
                grid.GestureRecognizers.Add(isolateTap);
                // Hovering a row highlights its item on the board.
                var hover = new PointerGestureRecognizer();
                // The grid's BindingContext is read when the event fires rather than captured
                // here, because the row's item is only assigned after the template is created;
                // with no item, a null Id is passed.
                hover.PointerEntered += (_, _) => ViewModel?.OnMouseEnterItem((grid.BindingContext as SelectionStackItem)?.Id);
                hover.PointerExited += (_, _) => ViewModel?.OnMouseLeaveItem();
                grid.GestureRecognizers.Add(hover);
                // The icon and button columns size to their content, and the text stack takes the
                // remaining width.
                grid.Add(iconLabel, 0, 0);
                grid.Add(textStack, 1, 0);
                grid.Add(deleteButton, 2, 0);
                return grid;
            });
        }
    }
}
