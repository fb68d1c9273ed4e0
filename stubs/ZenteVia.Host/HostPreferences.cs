// Stand-in for the MAUI platform host (see README "Stand-ins (stubs/)"): part of the console host that starts the program without a screen.
using System.Collections.Concurrent;
using Microsoft.Maui.Storage;

namespace ZenteVia.Host;

/// <summary>
/// Preferences kept in memory for as long as the host runs.
/// </summary>
internal sealed class HostPreferences : IPreferences
{
    private readonly ConcurrentDictionary<(string? SharedName, string Key), object?> _values = new();

    public bool ContainsKey(string key, string? sharedName = null) => _values.ContainsKey((sharedName, key));

    public void Remove(string key, string? sharedName = null) => _values.TryRemove((sharedName, key), out _);

    public void Clear(string? sharedName = null)
    {
        foreach (var entry in _values.Keys.Where(k => k.SharedName == sharedName))
        {
            _values.TryRemove(entry, out _);
        }
    }

    public void Set<T>(string key, T value, string? sharedName = null) => _values[(sharedName, key)] = value;

    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        _values.TryGetValue((sharedName, key), out var value) && value is T typed ? typed : defaultValue;
}
