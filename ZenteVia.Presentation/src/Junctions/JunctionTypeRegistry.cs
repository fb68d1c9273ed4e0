using ZenteVia.Domain.Models;

namespace ZenteVia.Presentation.Junctions;

/// <summary>
/// Default junction type registry. Registers a definition for every built-in junction type.
/// </summary>
public sealed class JunctionTypeRegistry : IJunctionTypeRegistry
{
    public static JunctionTypeRegistry Instance => _defaultInstance.Value;

    /// <summary>
    /// Keys are matched without regard to case.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, IJunctionTypeDefinition> _definitions = new(StringComparer.OrdinalIgnoreCase);
    private readonly IJunctionTypeDefinition _defaultDefinition = new EnumJunctionTypeDefinition(JunctionType.Smooth);

    public JunctionTypeRegistry()
    {
        // One definition per enum value; a later Register with the same key replaces it.
        foreach (var type in Enum.GetValues<JunctionType>())
            Register(new EnumJunctionTypeDefinition(type));
    }

    public void Register(IJunctionTypeDefinition definition)
    {
        ArgumentNullException.ThrowIfNull(definition);
        // The last definition registered for a key wins.
        _definitions[definition.Key] = definition;
    }

    public IJunctionTypeDefinition Get(string key)
    {
        // Null, empty and unknown keys all fall back to the Smooth definition and never throw.
        if (string.IsNullOrEmpty(key))
            return _defaultDefinition;
        return _definitions.TryGetValue(key, out var def) ? def : _defaultDefinition;
    }

    private static readonly Lazy<JunctionTypeRegistry> _defaultInstance =
        new(() => new JunctionTypeRegistry());
}

/// <summary>
/// Definition for built-in JunctionType enum values.
/// </summary>
public sealed class EnumJunctionTypeDefinition(JunctionType type) : IJunctionTypeDefinition
{
    public JunctionType Type { get; } = type;
    public string Key => Type.GetKey();
    public string DisplayName => Type.GetDisplayName();
    public string Description => Type.GetDescription();
    /// <summary>
    /// Gives the key of the next type in the cycle that GetNext defines.
    /// </summary>
    public string? NextKey => Type.GetNext().GetKey();
}
