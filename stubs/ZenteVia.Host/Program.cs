// Stand-in for the MAUI platform host (see README "Stand-ins (stubs/)"): part of the console host that starts the program without a screen.
using System.Runtime.InteropServices;

namespace ZenteVia.Host;

/// <summary>
/// Starts ZenteVia on the host stand-in: dotnet run --project stubs/ZenteVia.Host -- &lt;output folder&gt;.
/// App data and cache go under the output folder; the screen of each canvas is written there as PNG.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        var outputFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "zentevia-output");
        using var host = MauiHost.Start(outputFolder);

        Console.WriteLine($"ZenteVia started on {RuntimeInformation.OSDescription}");
        foreach (var line in host.Describe())
        {
            Console.WriteLine(line);
        }

        foreach (var file in host.WriteScreens(outputFolder))
        {
            Console.WriteLine($"Canvas written: {file}");
        }

        return 0;
    }
}
