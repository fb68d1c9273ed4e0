/*
 * Describes the 400 by 480 settings popup. It builds a SettingsPage on the modal view model, first
 * copying state from the main view model when one is registered.
 */
using System;
using ZenteVia.MAUI.Views;
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace ZenteVia.MAUI.Services.Popups.Definitions;

public sealed class SettingsPopupDefinition : IPopupPageDefinition
{
    public ModalType Type => ModalType.Settings;
    public string Title => ZenteVia.MAUI.Resources.Strings.AppResources.Settings;
    public double Width => 400;
    public double Height => 480;

    public Microsoft.Maui.Controls.Page CreatePage(IServiceProvider serviceProvider)
    {
        var main = serviceProvider.GetService<MainViewModel>();
        var modal = main?.ModalViewModel ?? serviceProvider.GetRequiredService<ModalViewModel>();
        // Without a MainViewModel, the container's ModalViewModel is passed to the page unsynced.
        if (main is not null)
        {
            modal.SyncFromMainViewModel(main);
        }

        return new SettingsPage(modal);
    }
}
