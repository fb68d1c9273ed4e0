/*
 * Appends a mapping to the shared button handler mapper, so each native UIButton it builds gets
 * the pad behavioral style; other platform views are skipped.
 */
using ZenteVia.Presentation.Player;
using Microsoft.Maui.Handlers;
using UIKit;

namespace ZenteVia.MAUI.Services.Platform;

public sealed class MacPlatformAppBootstrapper : DefaultPlatformAppBootstrapper
{
    public override void ConfigurePlatformHandlers()
    {
        ButtonHandler.Mapper.AppendToMapping("DisableMacCatalystButtonFocusRing", (handler, _) =>
        {
            if (handler.PlatformView is UIButton button)
            {
                button.PreferredBehavioralStyle = UIBehavioralStyle.Pad;
            }
        });
    }
}
