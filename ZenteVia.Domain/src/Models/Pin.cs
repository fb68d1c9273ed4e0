using System.Text.Json.Serialization;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Domain.Models;

/// <summary>
/// 表示 PCB 设计图中一个物理上的焊盘（如一个芯片上的引脚、一个电阻上连接电线的一端）。
/// 包含该焊盘在 2D 画布中的位置、尺寸等布局信息。
/// </summary>
public record Pin
{
    /// <summary>
    /// 焊盘的唯一标识符（与 <see cref="IPin.Id"/> 相同）。
    /// </summary>
    public string Id { get; init; } = null!;
    /// <summary>
    /// 所属芯片组件 ID（与 <see cref="PCBComponent.Id"/> 相同）。
    /// </summary>
    public string ComponentId { get; init; } = null!;
    /// <summary>
    /// 此焊盘的规范名称（引脚名）。
    /// </summary>
    public string Name { get; init; } = null!;
    /// <summary>
    /// 焊盘在 2D 画布上的相对坐标（局部坐标）。
    /// </summary>
    public Vector2 LocalPos { get; init; }
    /// <summary>
    /// 引脚作用（输入输出、电源、地等）。
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<PinType>))]
    public PinType Type { get; init; }
    /// <summary>
    /// 焊盘在2D画布上绝对坐标（运行时计算）
    /// </summary>
    public Vector2? GlobalPos { get; init; }
    /// <summary>
    /// 焊盘的装饰类型。
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<Decoration>))]
    public Decoration? Decoration { get; init; }
    /// <summary>
    /// 通孔直径（可选）。
    /// </summary>
    public double? HoleDiameter { get; init; }
    /// <summary>
    /// 焊盘直径。
    /// </summary>
    public double PadDiameter { get; init; }
    /// <summary>
    /// 焊盘外接矩形的宽（沿局部 X，即 <see cref="Rotation"/> 前的局部系）。
    /// </summary>
    public double PadWidth { get; init; }
    /// <summary>
    /// 焊盘外接矩形的高（沿局部 Y，即 <see cref="Rotation"/> 前的局部系）。
    /// </summary>
    public double PadHeight { get; init; }
    /// <summary>
    /// 焊盘拐角处的圆角半径。
    /// </summary>
    public double PadCornerRadius { get; init; }
    /// <summary>
    /// 此焊盘内部连接符号的外观几何形状。
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<PinShape>))]
    public PinShape Shape { get; init; }
    /// <summary>
    /// 旋转角度（度，0-360）。
    /// </summary>
    public float Rotation { get; init; }
    /// <summary>
    /// <c>#RRGGBB</c>。
    /// </summary>
    public string Color { get; init; } = null!;
    /// <summary>
    /// 是否已连接到线路
    /// </summary>
    public bool IsConnected { get; init; }
    /// <summary>
    /// 所属网络名称
    /// </summary>
    public string? NetName { get; init; }

    /// <summary>
    /// 创建焊盘实例。
    /// </summary>
    public static Pin Create(
        string id,
        string componentId,
        string name,
        Vector2 localPos,
        PinType type = PinType.IO) =>
        new()
        {
            Id = id,
            ComponentId = componentId,
            Name = name,
            LocalPos = localPos,
            Type = type,
            GlobalPos = null,
            Decoration = null,
            IsConnected = false,
            NetName = null
        };

    /// <summary>
    /// 返回设了全局坐标后的新 <see cref="Pin"/>（不可变更新）。
    /// </summary>
    public Pin WithGlobalPos(Vector2 globalPos) => this with { GlobalPos = globalPos };

    /// <summary>
    /// 全局唯一 ID（<c>componentId:name</c>）。
    /// </summary>
    public string FullId => $"{ComponentId}:{Name}";

    /// <summary>
    /// These flags read only Type and say nothing about IsConnected or NetName.
    /// </summary>
    public bool IsPowerPin => Type == PinType.Power;

    public bool IsGroundPin => Type == PinType.Ground;

    public bool IsIOPin => Type == PinType.IO;

    /// <summary>
    /// Returns whether the two pins' types allow a connection. It does not look at positions,
    /// IsConnected or NetName.
    /// </summary>
    public bool CanConnectTo(Pin otherPin)
    {
        // A pin never connects to itself. ComponentId and Id are both compared ignoring case, so
        // "U1" and "u1" count as the same component.
        if (string.Equals(ComponentId, otherPin.ComponentId, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(Id, otherPin.Id, StringComparison.OrdinalIgnoreCase))
            return false;

        // An IO pin connects to any type; otherwise both types must match. For example, Power to
        // Ground is false, Power to IO is true, and Ground to Ground is true.
        return Type == PinType.IO || otherPin.Type == PinType.IO || Type == otherPin.Type;
    }
}
