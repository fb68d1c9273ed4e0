/*
 * Builds a tool button for the component editor: its text, command, command parameter and tooltip
 * are bound to a ComponentEditorToolButton, a style is looked up by key first in named objects'
 * resources and then in application resources, and a data trigger recolors the button when the
 * tool's IsActive matches a looked-up value.
 */
using ZenteVia.Presentation.Shapes;
using Localization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace ZenteVia.MAUI.Views;

public partial class ComponentEditorPage
{
    private sealed partial class CompiledBindings2
    {
        private sealed partial class EditorInnerScope
        {
            internal object CreateEditorButton()
            {
                Button button = new Button();
                // Gives the button its own name scope.
                NameScope.SetNameScope(button, new NameScope());

                // Typed lambdas bind each property against the button's ComponentEditorToolButton
                // binding context.
                button.SetBinding(Button.TextProperty, static (ComponentEditorToolButton tool) => tool.Icon);
                button.SetBinding(Button.CommandProperty, static (ComponentEditorToolButton tool) => tool.Command);
                // Passes the tool's name to the command when it executes.
                button.SetBinding(Button.CommandParameterProperty, static (ComponentEditorToolButton tool) => tool.ToolName);
                button.SetBinding(ToolTipProperties.TextProperty, static (ComponentEditorToolButton tool) => tool.ToolTip);

                string styleKey = LookupTable.GetString462();
                // Takes the style from the first VisualElement in NamedObjects whose own Resources
                // hold the key, so earlier entries win.
                foreach (object owner in NamedObjects)
                {
                    if (owner is VisualElement element && element.Resources.TryGetValue(styleKey, out object style))
                    {
                        button.Style = (Style)style;
                        break;
                    }
                }
                // Application resources are searched only when no named object supplied the style;
                // if neither has it, the button has no explicit style.
                if (button.Style == null && Application.Current is { } app && app.Resources.TryGetValue(styleKey, out object appStyle))
                {
                    button.Style = (Style)appStyle;
                }

                // The setters below apply while the bound value equals Value and are reverted when
                // it stops matching.
                DataTrigger activeTrigger = new DataTrigger(typeof(Button))
                {
                    Binding = BindingBase.Create(static (ComponentEditorToolButton tool) => tool.IsActive),
                    Value = LookupTable.GetString555(),
                };
                // Each color is given as opaque RGBA components in the 0–1 range.
                activeTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = new Color(0.1764706f, 0.41568628f, 0.30980393f, 1f),
                });
                activeTrigger.Setters.Add(new Setter
                {
                    Property = Button.TextColorProperty,
                    Value = new Color(0.9529412f, 1f, 0.96862745f, 1f),
                });
                activeTrigger.Setters.Add(new Setter
                {
                    Property = Button.BorderColorProperty,
                    Value = new Color(0.43529412f, 0.7490196f, 0.5686275f, 1f),
                });
                button.Triggers.Add(activeTrigger);

                return button;
            }
        }
    }
}
