/*
 * Describes the 540 by 620 keyboard shortcuts popup. Its page is built directly around a modal
 * view model rather than resolved from the container.
 */
using System;
using ZenteVia.MAUI.Views;
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace ZenteVia.MAUI.Services.Popups.Definitions;

public sealed class KeyboardShortcutsPopupDefinition : IPopupPageDefinition
{
    public ModalType Type => ModalType.KeyboardShortcuts;
    public string Title => ZenteVia.MAUI.Resources.Strings.AppResources.KeyboardShortcuts;
    public double Width => 540;
    public double Height => 620;

    public Microsoft.Maui.Controls.Page CreatePage(IServiceProvider serviceProvider)
    {
        var main = serviceProvider.GetService<MainViewModel>();
        // Uses the ModalViewModel held by MainViewModel when both exist. Otherwise the container
        // must supply one, or GetRequiredService throws.
        var modal = main?.ModalViewModel ?? serviceProvider.GetRequiredService<ModalViewModel>();
        return new ShortcutsPage(modal);
    }
}
