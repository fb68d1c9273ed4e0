namespace ZenteVia.MAUI.Services.Popups;

using System.Diagnostics.CodeAnalysis;
using ZenteVia.Presentation.Messages;

/// <summary>
/// 弹出窗口页面注册表接口
/// </summary>
public interface IPopupPageRegistry
{
    /// <summary>
    /// 尝试根据弹窗类型获取页面定义
    /// </summary>
    bool TryGetDefinition(ModalType type, [NotNullWhen(true)] out IPopupPageDefinition? definition);

    /// <summary>
    /// 注册新的弹窗页面定义
    /// </summary>
    void Register(IPopupPageDefinition definition);
}
