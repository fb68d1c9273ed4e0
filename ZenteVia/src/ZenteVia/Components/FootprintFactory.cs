using System.Text.Json;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Serialization;

namespace ZenteVia.Components;

/// <summary>
/// The component library: the built-in footprints shipped in this assembly
/// (Components/Footprints/*.json) plus the user's footprints, one {id}.json each, in the
/// components directory. Ids are matched ignoring case; a saved footprint with a built-in id
/// takes its place until it is deleted.
/// </summary>
public sealed class FootprintFactory : IFootprintFactory
{
    private const string ResourcePrefix = "ZenteVia.Components.Footprints.";

    private static readonly Lazy<IReadOnlyList<ComponentDefinition>> BuiltIns = new(LoadBuiltIns);

    private readonly string? _componentsDirectory;
    private readonly Dictionary<string, ComponentDefinition> _definitions = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _sync = new();

    public FootprintFactory(string? componentsDirectory = null)
    {
        _componentsDirectory = componentsDirectory;

        foreach (var definition in BuiltIns.Value)
        {
            _definitions[definition.Id] = definition;
        }

        if (string.IsNullOrWhiteSpace(componentsDirectory))
        {
            return;
        }

        Directory.CreateDirectory(componentsDirectory);
        foreach (var file in Directory.EnumerateFiles(componentsDirectory, "*.json").Order(StringComparer.Ordinal))
        {
            foreach (var definition in ReadUserFile(file))
            {
                _definitions[definition.Id] = definition with { IsBuiltIn = false };
            }
        }
    }

    public ComponentDefinition? GetFootprint(string id)
    {
        lock (_sync)
        {
            return _definitions.GetValueOrDefault(id);
        }
    }

    /// <summary>Every footprint shown in the library (the hidden junction is left out).</summary>
    public IEnumerable<ComponentDefinition> GetAll()
    {
        lock (_sync)
        {
            return _definitions.Values.Where(d => d.ShowInLibrary).ToList();
        }
    }

    /// <summary>Stores the footprint as a user footprint and writes it to {id}.json.</summary>
    public void SaveComponent(ComponentDefinition definition)
    {
        var custom = definition with { IsBuiltIn = false };
        lock (_sync)
        {
            if (_componentsDirectory is not null)
            {
                Directory.CreateDirectory(_componentsDirectory);
                File.WriteAllText(PathFor(custom.Id),
                    JsonSerializer.Serialize(custom, ZenteViaJsonContext.Default.ComponentDefinition));
            }

            _definitions[custom.Id] = custom;
        }
    }

    /// <summary>
    /// Removes a user footprint and its file; false for built-in or unknown ids. A built-in
    /// footprint of the same id is served again afterwards.
    /// </summary>
    public bool DeleteComponent(string id)
    {
        lock (_sync)
        {
            if (!_definitions.TryGetValue(id, out var current) || current.IsBuiltIn)
            {
                return false;
            }

            if (_componentsDirectory is not null)
            {
                var path = PathFor(current.Id);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }

            _definitions.Remove(id);
            var builtIn = BuiltIns.Value.FirstOrDefault(d => string.Equals(d.Id, id, StringComparison.OrdinalIgnoreCase));
            if (builtIn is not null)
            {
                _definitions[builtIn.Id] = builtIn;
            }

            return true;
        }
    }

    private string PathFor(string id) => Path.Combine(_componentsDirectory!, id + ".json");

    private static IReadOnlyList<ComponentDefinition> LoadBuiltIns()
    {
        var assembly = typeof(FootprintFactory).Assembly;
        var definitions = new List<ComponentDefinition>();
        foreach (var name in assembly.GetManifestResourceNames()
                     .Where(n => n.StartsWith(ResourcePrefix, StringComparison.Ordinal))
                     .Order(StringComparer.Ordinal))
        {
            using var stream = assembly.GetManifestResourceStream(name)!;
            var definition = JsonSerializer.Deserialize(stream, ZenteViaJsonContext.Default.ComponentDefinition)!;
            definitions.Add(definition with { IsBuiltIn = true });
        }

        return definitions;
    }

    /// <summary>
    /// A user file holds one footprint or a list of them. A file that cannot be read is skipped,
    /// so one broken file does not hide the rest of the library.
    /// </summary>
    private static IEnumerable<ComponentDefinition> ReadUserFile(string path)
    {
        try
        {
            var json = File.ReadAllText(path);
            var list = json.TrimStart().StartsWith('[')
                ? JsonSerializer.Deserialize(json, ZenteViaJsonContext.Default.ListComponentDefinition)
                : [JsonSerializer.Deserialize(json, ZenteViaJsonContext.Default.ComponentDefinition)];
            return list?.OfType<ComponentDefinition>().Where(d => !string.IsNullOrWhiteSpace(d.Id)).ToList() ?? [];
        }
        catch (Exception ex) when (ex is JsonException or IOException)
        {
            return [];
        }
    }
}
