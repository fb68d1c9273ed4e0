/*
 * Contract for showing a page in its own titled window, 480 by 600 unless sized otherwise.
 */
using Microsoft.Maui.Controls;

namespace ZenteVia.MAUI.Services;

public interface IPopupWindowService
{
    void OpenWindow(Page page, string title, double width = 480, double height = 600);
}
