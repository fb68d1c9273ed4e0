/*
 * Immutable record for one placed component on the 2D canvas, holding its identity, footprint
 * reference, position, rotation, optional value, lock and junction data, size and colour. Create
 * fills in defaults, and each With method returns a changed copy through a `with` expression
 * instead of mutating. The geometry helpers take the width and height from the caller, typically
 * the pair from GetEffectiveDimensions. They treat Position as the top-left corner and do not use
 * Rotation.
 */
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Domain.Models;

/// <summary>
/// 表示 PCB 设计图中一个物理上的组件实例（如一个芯片、一个电阻、一座充电桩）。
/// 包含该实例在 2D 画布中的位置、尺寸等布局信息。
/// 尺寸若未指定则取 <see cref="IFootprint.Size"/>；尺寸若修改则画布上的体型会相应修改。
/// </summary>
public record PCBComponent
{
    /// <summary>
    /// 组件唯一标识符。
    /// </summary>
    public string Id { get; init; } = null!;
    /// <summary>
    /// <see cref="IFootprint.FootprintId"/>。
    /// </summary>
    public string FootprintId { get; init; } = null!;
    /// <summary>
    /// 组件的用户可读名称。
    /// </summary>
    public string Name { get; init; } = null!;
    /// <summary>
    /// 组件在2D画布上 局部坐标（相对于它自己的原点）。
    /// </summary>
    public Vector2 Position { get; init; }
    /// <summary>
    /// 组件的旋转角度（弧度制）。
    /// </summary>
    public float Rotation { get; init; }

    // ==============================
    // Physical & Logical Properties
    // ==============================
    /// <summary>
    /// 物理属性：组件的值或规格（如"10kΩ"、"5V"、"STM32F407"等）
    /// </summary>
    public string? Value { get; init; }
    /// <summary>
    /// 锁定状态：锁定后是否允许修改
    /// </summary>
    public bool? Locked { get; init; }
    /// <summary>
    /// 扩展属性：节点类型（可选，用于节点标注）
    /// </summary>
    public JunctionType? JunctionType { get; init; }

    // ==============================
    // Dimensions (from Footprint library, but can be overridden)
    // ==============================
    /// <summary>
    /// 组件的宽度（视觉大小，单位：逻辑像素）。
    /// </summary>
    public float Width { get; init; }
    /// <summary>
    /// 组件的高度（视觉大小，单位：逻辑像素）。
    /// </summary>
    public float Height { get; init; }
    /// <summary>
    /// <c>#RRGGBB</c>。
    /// </summary>
    public string Color { get; init; } = null!;

    // ==============================
    // Helper Methods
    // ==============================

    /// <summary>
    /// 获取组件的实际尺寸（优先使用用户设置的值，否则使用 Footprint 库的默认值）
    /// </summary>
    public (float width, float height) GetEffectiveDimensions(IFootprint? footprint)
    {
        // A Width of zero or below counts as unset and falls back to the footprint's Size.Width,
        // or to 20 when no footprint is passed. For example, Width 0 with a null footprint gives
        // 20, while Width 15 gives 15 whatever the footprint is.
        var effectiveWidth = Width > 0 ? Width : (float)(footprint?.Size.Width ?? 20);
        // Height falls back the same way as width, and each axis is checked on its own, so a
        // component can override only one of the two dimensions.
        var effectiveHeight = Height > 0 ? Height : (float)(footprint?.Size.Height ?? 20);
        return (effectiveWidth, effectiveHeight);
    }

    /// <summary>
    /// 创建新组件实例
    /// </summary>
    public static PCBComponent Create(
        string id,
        string footprintId,
        string name,
        Vector2 position,
        float width = 0,
        float height = 0,
        string color = "#10B981") =>
        new()
        {
            Id = id,
            FootprintId = footprintId,
            Name = name,
            Position = position,
            Rotation = 0,
            Value = null,
            Locked = false,
            JunctionType = default,
            Width = width,
            Height = height,
            Color = color
        };

    // ==============================
    // Immutable Update Methods
    // ==============================

    public PCBComponent WithPosition(Vector2 newPosition) => this with { Position = newPosition };
    /// <summary>
    /// The angle is stored exactly as given, with no wrapping or range check.
    /// </summary>
    public PCBComponent WithRotation(float newRotation) => this with { Rotation = newRotation };
    public PCBComponent WithName(string newName) => this with { Name = newName };
    public PCBComponent WithValue(string? newValue) => this with { Value = newValue };
    /// <summary>
    /// Locked is nullable on the record, but this method always stores a definite true or false.
    /// </summary>
    public PCBComponent WithLocked(bool isLocked) => this with { Locked = isLocked };
    /// <summary>
    /// Setting a size of 0 here makes GetEffectiveDimensions fall back to the footprint size again.
    /// </summary>
    public PCBComponent WithWidth(float newWidth) => this with { Width = newWidth };
    public PCBComponent WithHeight(float newHeight) => this with { Height = newHeight };
    public PCBComponent WithSize(float newWidth, float newHeight) => this with { Width = newWidth, Height = newHeight };
    public PCBComponent WithColor(string newColor) => this with { Color = newColor };

    /// <summary>
    /// 获取组件中心点的世界坐标
    /// </summary>
    public Vector2 GetCenterPosition(float width, float height) =>
        Position + new Vector2(width / 2, height / 2);

    /// <summary>
    /// 获取组件的边界框
    /// </summary>
    public (Vector2 topLeft, Vector2 bottomRight) GetBounds(float width, float height) =>
        (Position, Position + new Vector2(width, height));

    /// <summary>
    /// 检查两个组件的边界框是否相交
    /// </summary>
    public bool IntersectsWith(PCBComponent other, Vector2 thisSize, Vector2 otherSize)
    {
        // The sizes come from the arguments, not from the Width and Height fields, so unset (zero)
        // fields do not shrink the boxes.
        var (thisMin, thisMax) = GetBounds(thisSize.X, thisSize.Y);
        var (otherMin, otherMax) = other.GetBounds(otherSize.X, otherSize.Y);

        // Strict comparisons mean boxes that only share an edge do not intersect. For example,
        // this box at (0,0) sized (10,10) and the other at (10,0) give thisMax.X 10 > otherMin.X
        // 10, which is false.
        return thisMin.X < otherMax.X && thisMax.X > otherMin.X &&
               thisMin.Y < otherMax.Y && thisMax.Y > otherMin.Y;
    }

    /// <summary>
    /// Value is shown in parentheses only when it is non-null, and the bracketed tag is appended
    /// only when Locked is true, so null and false both leave it out.
    /// </summary>
    public override string ToString() =>
        $"{Name}{(Value != null ? $"({Value})" : "")} @ {Position}{(Locked == true ? " [重要位置]" : "")}";
}
