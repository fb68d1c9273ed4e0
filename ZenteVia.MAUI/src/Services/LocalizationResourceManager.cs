namespace ZenteVia.MAUI.Services;

/// <summary>
/// Looks up the app's window texts by resource key; an unknown key comes back as itself.
/// </summary>
public sealed class LocalizationResourceManager
{
    private static readonly IReadOnlyDictionary<string, string> Texts = new Dictionary<string, string>
    {
        ["ComponentEditor_Title"] = "Component Editor",
    };

    public static LocalizationResourceManager Instance { get; } = new();

    public string this[string key] => Texts.TryGetValue(key, out var text) ? text : key;
}
