/*
 * Null-safe accessors for a shortcut's Tokens and Description: getters pair the value with a found
 * flag, setters write only to a non-null shortcut, and two helpers return the shortcut typed as
 * object.
 */
using ZenteVia.Presentation.Models;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Maui.Controls;
using System.Runtime.CompilerServices;

namespace ZenteVia.MAUI.Views;

/// <summary>
/// ComponentEditorPage.xaml 的互動邏輯
/// </summary>
public partial class ComponentEditorPage : ContentPage, IDisposable
{
    private sealed partial class NameScopeHolder
    {
        /// <summary>
        /// Returns (Tokens, true); a null shortcut yields default, i.e. (null, false), so callers
        /// can tell a missing shortcut from null Tokens.
        /// </summary>
        private static ValueTuple<IReadOnlyList<ComponentEditorKeyToken>, bool> GetTokens(ComponentEditorShortcut shortcut)
        {
            // The object cast compares the reference directly, bypassing any overloaded ==
            // operator.
            if ((object)shortcut != null)
            {
                return new ValueTuple<IReadOnlyList<ComponentEditorKeyToken>, bool>(shortcut.Tokens, true);
            }
            return default(ValueTuple<IReadOnlyList<ComponentEditorKeyToken>, bool>);
        }

        /// <summary>
        /// A null shortcut makes this a silent no-op rather than throwing.
        /// </summary>
        private static void SetTokens(ComponentEditorShortcut shortcut, IReadOnlyList<ComponentEditorKeyToken> tokens)
        {
            if ((object)shortcut != null)
            {
                shortcut.Tokens = tokens;
            }
        }

        private static object AsObject(ComponentEditorShortcut shortcut)
        {
            return shortcut;
        }

        /// <summary>
        /// Same pattern as GetTokens: (Description, true), or (null, false) when shortcut is null.
        /// </summary>
        private static ValueTuple<string, bool> GetDescription(ComponentEditorShortcut shortcut)
        {
            if ((object)shortcut != null)
            {
                return new ValueTuple<string, bool>(shortcut.Description, true);
            }
            return default(ValueTuple<string, bool>);
        }

        private static void SetDescription(ComponentEditorShortcut shortcut, string description)
        {
            if ((object)shortcut != null)
            {
                shortcut.Description = description;
            }
        }

        /// <summary>
        /// Returns the same reference as AsObject; null stays null.
        /// </summary>
        private static object AsSource(ComponentEditorShortcut shortcut)
        {
            return shortcut;
        }
    }
}
