/*
 * Describes the About popup: its modal type, a localized title and a 420 by 420 size, with the
 * page resolved from dependency injection.
 */
using System;
using ZenteVia.MAUI.Views;
using ZenteVia.Presentation.Messages;
using Microsoft.Extensions.DependencyInjection;

namespace ZenteVia.MAUI.Services.Popups.Definitions;

public sealed class AboutPopupDefinition : IPopupPageDefinition
{
    public ModalType Type => ModalType.About;
    public string Title => ZenteVia.MAUI.Resources.Strings.AppResources.About;
    public double Width => 420;
    public double Height => 420;
    /// <summary>
    /// Throws if AboutPage is not registered.
    /// </summary>
    public Microsoft.Maui.Controls.Page CreatePage(IServiceProvider serviceProvider) =>
        serviceProvider.GetRequiredService<AboutPage>();
}
