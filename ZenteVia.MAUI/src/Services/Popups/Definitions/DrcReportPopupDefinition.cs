/*
 * Describes the DRC report popup, a 760 by 560 window with a localized title, whose page is
 * resolved from dependency injection.
 */
using System;
using ZenteVia.MAUI.Views;
using ZenteVia.Presentation.Messages;
using Microsoft.Extensions.DependencyInjection;

namespace ZenteVia.MAUI.Services.Popups.Definitions;

public sealed class DrcReportPopupDefinition : IPopupPageDefinition
{
    public ModalType Type => ModalType.DrcReport;
    public string Title => ZenteVia.MAUI.Resources.Strings.AppResources.DrcCheck;
    public double Width => 760;
    public double Height => 560;
    /// <summary>
    /// Throws InvalidOperationException when DrcCheckPage has no registration.
    /// </summary>
    public Microsoft.Maui.Controls.Page CreatePage(IServiceProvider serviceProvider) =>
        serviceProvider.GetRequiredService<DrcCheckPage>();
}
