/*
 * Builds, in code, the visual tree for one list item inside InspectorView: a styled Border holding
 * a five-column Grid whose children bind their text, color and commands to paths read from
 * LookupTable. BuildContent assembles the tree and calls FindResource for the border style and the
 * color converter. FindResource searches the objects in Bindings first and the application's
 * resources last. Item-level bindings use the element's own BindingContext, while the tap and
 * delete commands climb to the nearest InspectorView ancestor, so one command on the view serves
 * every item and each item passes its own bound value as the parameter.
 */
#nullable disable
using Localization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ZenteVia.MAUI.Views;

public partial class InspectorView : ContentView
{
    private sealed partial class BindingHelpers
    {
        /// <summary>
        /// Every binding without an explicit source resolves against whatever BindingContext the
        /// item receives later, so the tree can be built before any data is attached.
        /// </summary>
        internal object BuildContent()
        {
            var border = new Border();
            // If no resource matches the key, FindResource returns null and the border keeps its
            // default styling instead of failing.
            border.SetValue(VisualElement.StyleProperty, FindResource(LookupTable.GetString707()));

            var tap = new TapGestureRecognizer();
            // The command comes from the nearest InspectorView found by walking up the visual
            // tree, not from the item, so a tap has no command until the border sits inside such a
            // view.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(LookupTable.GetString1052(),
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(InspectorView))));
            // This parameter binding has no source, so it reads from the item's own
            // BindingContext; the delete button below binds the same path, so both commands
            // receive the same value.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(LookupTable.GetString1054()));
            border.GestureRecognizers.Add(tap);

            // Columns 0, 1, 3 and 4 size to their content; column 2 is star-sized and takes
            // whatever width remains, so only the text stack stretches or shrinks with the item.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)),
                ColumnSpacing = 8
            };

            var colorBar = new BoxView
            {
                WidthRequest = 3,
                HeightRequest = 34,
                CornerRadius = new CornerRadius(1.5),
                VerticalOptions = LayoutOptions.Center
            };
            // A missing resource gives a null converter and the color binds without conversion; a
            // resource under that key that is not an IValueConverter makes this cast throw.
            colorBar.SetBinding(BoxView.ColorProperty, new Binding(LookupTable.GetString636(),
                converter: (IValueConverter)FindResource(LookupTable.GetString163())));
            Grid.SetColumn(colorBar, 0);
            grid.Children.Add(colorBar);

            var iconLabel = new Label
            {
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            iconLabel.SetBinding(Label.TextProperty, new Binding(LookupTable.GetString1055()));
            Grid.SetColumn(iconLabel, 1);
            grid.Children.Add(iconLabel);

            var textStack = new StackLayout
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(textStack, 2);

            var headerRow = new HorizontalStackLayout { Spacing = 6 };

            var nameLabel = new Label
            {
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.White
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding(LookupTable.GetString576()));
            headerRow.Children.Add(nameLabel);

            var typeLabel = new Label
            {
                FontSize = 9,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#10B981"),
                VerticalOptions = LayoutOptions.Center
            };
            typeLabel.SetBinding(Label.TextProperty, new Binding(LookupTable.GetString1056()));
            headerRow.Children.Add(typeLabel);

            textStack.Children.Add(headerRow);

            var descriptionLabel = new Label
            {
                FontSize = 10,
                TextColor = Color.FromArgb("#A1A1AA")
            };
            descriptionLabel.SetBinding(Label.TextProperty, new Binding(LookupTable.GetString1038()));
            textStack.Children.Add(descriptionLabel);

            var detailsLabel = new Label
            {
                FontSize = 9,
                TextColor = Color.FromArgb("#71717A")
            };
            detailsLabel.SetBinding(Label.TextProperty, new Binding(LookupTable.GetString1057()));
            textStack.Children.Add(detailsLabel);

            // The stack joins the grid only after its rows are filled; its column was set earlier,
            // so its position does not depend on when it is added.
            grid.Children.Add(textStack);

            var deleteButton = new Button
            {
                Text = LookupTable.GetString1058(),
                FontSize = 12,
                TextColor = Color.FromArgb("#EF4444"),
                BackgroundColor = Colors.Transparent,
                BorderWidth = 0,
                Padding = new Thickness(0),
                WidthRequest = 28,
                HeightRequest = 28,
                VerticalOptions = LayoutOptions.Center
            };
            // Like the tap command, this binds to a command on the enclosing InspectorView, with
            // the item's value as the parameter.
            deleteButton.SetBinding(Button.CommandProperty, new Binding(LookupTable.GetString1059(),
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(InspectorView))));
            deleteButton.SetBinding(Button.CommandParameterProperty, new Binding(LookupTable.GetString1054()));
            ToolTipProperties.SetText(deleteButton, LookupTable.GetString1061());
            Grid.SetColumn(deleteButton, 3);
            grid.Children.Add(deleteButton);

            var markerLabel = new Label
            {
                Text = LookupTable.GetString777(),
                FontSize = 12,
                TextColor = Color.FromArgb("#10B981"),
                VerticalOptions = LayoutOptions.Center
            };
            // The marker's text is fixed from the lookup table and has no binding, so it looks the
            // same on every item.
            Grid.SetColumn(markerLabel, 4);
            grid.Children.Add(markerLabel);

            border.Content = grid;
            return border;
        }

        /// <summary>
        /// Returns the first value found for the key, checking providers in Bindings in enumeration
        /// order, so an earlier object's entry hides a later one with the same key.
        /// </summary>
        private object FindResource(string key)
        {
            foreach (object parent in Bindings)
            {
                // Checking IsResourcesCreated before reading Resources skips providers that never
                // made a dictionary, since reading Resources on a MAUI element creates an empty
                // one.
                if (parent is IResourcesProvider provider
                    && provider.IsResourcesCreated
                    && provider.Resources.TryGetValue(key, out object value))
                {
                    return value;
                }
            }

            // Application resources are checked only when no provider in Bindings has the key;
            // with no current application or no match, null is returned.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
            {
                return appValue;
            }

            return null;
        }
    }
}
