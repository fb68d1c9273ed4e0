/*
 * Extension methods on JunctionType that give a description, a display name, a lowercase key and
 * the next value in a fixed rotation. Descriptions are read once by reflection into a static
 * table. Every lookup falls back to the enum name, or to Smooth for the rotation, when a value is
 * missing.
 */
using System.ComponentModel;
using System.Reflection;

namespace ZenteVia.Domain.Models;

public static class JunctionTypeExtensions
{
    /// <summary>
    /// Built once when the class is first used. A member without a DescriptionAttribute maps to its
    /// own name.
    /// </summary>
    private static readonly Dictionary<JunctionType, string> Descriptions =
        Enum.GetValues<JunctionType>()
            .ToDictionary(
                junctionType => junctionType,
                junctionType => typeof(JunctionType)
                    .GetField(junctionType.ToString())
                    ?.GetCustomAttribute<DescriptionAttribute>()?.Description
                    ?? junctionType.ToString());

    /// <summary>
    /// Rotation runs Smooth to Linear, then Independent, then back to Smooth.
    /// </summary>
    private static readonly Dictionary<JunctionType, JunctionType> NextCycle = new()
    {
        [JunctionType.Smooth] = JunctionType.Linear,
        [JunctionType.Linear] = JunctionType.Independent,
        [JunctionType.Independent] = JunctionType.Smooth
    };

    /// <summary>
    /// Values outside the table, such as an integer cast to an undefined member, fall back to their
    /// numeric text.
    /// </summary>
    public static string GetDescription(this JunctionType junctionType) =>
        Descriptions.TryGetValue(junctionType, out var description)
            ? description
            : junctionType.ToString();

    public static string GetDisplayName(this JunctionType junctionType) =>
        junctionType.ToString();

    public static string GetKey(this JunctionType junctionType) =>
        junctionType.ToString().ToLowerInvariant();

    /// <summary>
    /// Any value not in the rotation restarts it at Smooth.
    /// </summary>
    public static JunctionType GetNext(this JunctionType junctionType) =>
        NextCycle.TryGetValue(junctionType, out var next)
            ? next
            : JunctionType.Smooth;
}
