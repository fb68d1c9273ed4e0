namespace ZenteVia.Components;

/// <summary>Example boards shipped inside this assembly (Components/Examples/*.json).</summary>
public static class ExampleProjects
{
    private const string ResourcePrefix = "ZenteVia.Components.Examples.";

    /// <summary>Returns the project JSON of the named example, or null when there is none.</summary>
    public static string? LoadExampleJson(string fileName)
    {
        using var stream = typeof(ExampleProjects).Assembly.GetManifestResourceStream(ResourcePrefix + fileName);
        if (stream is null)
        {
            return null;
        }

        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
