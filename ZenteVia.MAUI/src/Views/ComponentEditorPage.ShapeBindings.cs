/*
 * Reads and writes properties of a ComponentEditorShape while tolerating a null shape: each getter
 * returns the property value with a flag that is true only when a shape was given, the setter
 * ignores a null shape, and the boxing helpers return the shape itself as an object.
 */
using ZenteVia.Presentation.Models;
using Microsoft.Maui.Controls;
using System;

namespace ZenteVia.MAUI.Views;

public partial class ComponentEditorPage : ContentPage, IDisposable
{
    private sealed partial class PageScopes
    {
        public PageScopes()
        {
        }

        /// <summary>
        /// A null shape gives (null, false), so callers can tell a missing shape from a shape whose
        /// Color is null, which gives (null, true).
        /// </summary>
        private static (string?, bool) GetColor(ComponentEditorShape shape)
        {
            ComponentEditorShape current = shape;
            if (current == null)
            {
                (string?, bool) result;
                result.Item1 = null;
                result.Item2 = false;
                return result;
            }
            return (current.Color, true);
        }

        /// <summary>
        /// With a null shape nothing happens and the value is dropped without an exception.
        /// </summary>
        private static void SetColor(ComponentEditorShape shape, string value)
        {
            ComponentEditorShape current = shape;
            if (current == null)
            {
                return;
            }
            current.Color = value;
        }

        /// <summary>
        /// Returns the same reference typed as object, and null stays null.
        /// </summary>
        private static object BoxForColorBinding(ComponentEditorShape shape)
        {
            return shape;
        }

        private static (string?, bool) GetFullDisplayName(ComponentEditorShape shape)
        {
            ComponentEditorShape current = shape;
            if (current == null)
            {
                (string? Item1, bool Item2) tuple = (null, false);
                return tuple;
            }
            return (current.FullDisplayName, true);
        }

        private static object BoxForDisplayNameBinding(ComponentEditorShape shape)
        {
            return shape;
        }

        private static (string?, bool) GetFormattedPosition(ComponentEditorShape shape)
        {
            ComponentEditorShape current = shape;
            if (current == null)
            {
                (string? Item1, bool Item2) tuple = (null, false);
                return tuple;
            }
            return (current.FormattedPosition, true);
        }

        private static object BoxForPositionBinding(ComponentEditorShape shape)
        {
            return shape;
        }
    }
}
