/*
 * Builds the view for one editor tool section: a bold centered caption, a column of buttons
 * generated from the section's Buttons collection, and a thin divider underneath.
 */
using System;
using ZenteVia.Presentation.Shapes;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ZenteVia.MAUI.Views;

public partial class ComponentEditorPage : ContentPage, IDisposable
{
    /// <summary>
    /// Sets no binding source, so both bindings resolve against whatever BindingContext the
    /// returned view inherits from its host.
    /// </summary>
    private object CreateToolSectionContent()
    {
        var title = new Label
        {
            FontSize = 8,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#065F46"),
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 6),
        };
        title.SetBinding(Label.TextProperty, nameof(ComponentEditorToolSection.Title));

        var buttons = new VerticalStackLayout
        {
            Spacing = 0,
            HorizontalOptions = LayoutOptions.Center,
        };
        // Only the property name comes from ComponentEditorToolSection; the path is resolved at
        // runtime.
        buttons.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ComponentEditorToolSection.Buttons));
        // Each tool button is built by CreateEditorButton per item, so adding or removing items in
        // Buttons adds or removes buttons here.
        BindableLayout.SetItemTemplate(buttons, new DataTemplate(CreateEditorButton));

        // Children stack in order as title, buttons, divider. The divider's Thickness(4, 10) gives
        // 4 units of horizontal margin and 10 units of vertical margin.
        return new VerticalStackLayout
        {
            Spacing = 0,
            HorizontalOptions = LayoutOptions.Center,
            Children =
            {
                title,
                buttons,
                new BoxView
                {
                    Color = Color.FromArgb("#1A4A23"),
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(4, 10),
                },
            },
        };
    }
}
