/*
 * Helpers read a tool section's title or button list and pair it with a flag. The flag is false,
 * and the value is default, when the section is null, so a missing section can be told apart from
 * a section whose property is null. Companion methods return the section itself as object.
 */
using ZenteVia.Presentation.Shapes;
using Microsoft.Maui.Controls;

namespace ZenteVia.MAUI.Views;
#nullable disable

public partial class ComponentEditorPage : ContentPage, IDisposable
{
    private sealed partial class CompiledBindings2
    {
        private static (string, bool) GetSectionTitle(ComponentEditorToolSection section)
        {
            var source = section;
            if (section is not null)
            {
                return (source.Title, true);
            }

            // A null section gives (null, false).
            return default;
        }

        private static object BoxSection(ComponentEditorToolSection section)
        {
            return section;
        }

        private static (IReadOnlyList<ComponentEditorToolButton>, bool) GetSectionButtons(ComponentEditorToolSection section)
        {
            var source = section;
            if (section is not null)
            {
                return (source.Buttons, true);
            }

            // As with the title, a null section gives (null, false) rather than an empty list.
            return default;
        }

        private static object BoxSectionButtons(ComponentEditorToolSection section)
        {
            return section;
        }
    }
}
