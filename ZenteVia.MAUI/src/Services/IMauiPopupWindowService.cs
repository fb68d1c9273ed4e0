using Microsoft.Maui.Controls;

namespace ZenteVia.MAUI.Services;

/// <summary>
/// MAUI 弹窗/独立窗口服务接口 (MAUI Popup Window Service Interface)
/// 负责拉起组件浏览、编辑、管理等子页面窗口
/// </summary>
public interface IMauiPopupWindowService
{
    /// <summary>
    /// 打开一个独立的模态窗口
    /// </summary>
    /// <param name="page">目标页面</param>
    /// <param name="title">窗口标题</param>
    /// <param name="width">窗口宽度</param>
    /// <param name="height">窗口高度</param>
    void OpenWindow(Page page, string title, double width = 480, double height = 600);
}
