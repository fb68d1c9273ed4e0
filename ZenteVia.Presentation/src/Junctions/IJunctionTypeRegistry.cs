namespace ZenteVia.Presentation.Junctions;

/// <summary>
/// Describes one junction type for the inspector: its key, texts and the key that follows it
/// when the type is cycled.
/// </summary>
public interface IJunctionTypeDefinition
{
    string Key { get; }

    string DisplayName { get; }

    string Description { get; }

    string? NextKey { get; }
}

/// <summary>
/// Looks up junction type definitions by key.
/// </summary>
public interface IJunctionTypeRegistry
{
    void Register(IJunctionTypeDefinition definition);

    IJunctionTypeDefinition Get(string key);
}
