namespace ZenteVia.MAUI.Services.Popups;

using ZenteVia.Presentation.Messages;
using Microsoft.Maui.Controls;
using System;

/// <summary>
/// 弹出窗口页面定义接口
/// </summary>
public interface IPopupPageDefinition
{
    /// <summary>
    /// 弹出窗口类型
    /// </summary>
    ModalType Type { get; }

    /// <summary>
    /// 弹出窗口标题
    /// </summary>
    string Title { get; }

    /// <summary>
    /// 弹出窗口宽度
    /// </summary>
    double Width { get; }

    /// <summary>
    /// 弹出窗口高度
    /// </summary>
    double Height { get; }

    /// <summary>
    /// 创建页面实例
    /// </summary>
    /// <param name="serviceProvider">依赖注入服务提供者</param>
    Page CreatePage(IServiceProvider serviceProvider);
}
