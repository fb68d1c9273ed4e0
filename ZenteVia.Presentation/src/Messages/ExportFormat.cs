namespace ZenteVia.Presentation.Messages;

/// <summary>
/// The file formats the board can be exported to.
/// </summary>
public enum ExportFormat
{
    Svg,
    Gerber,
    Grbl
}

/// <summary>
/// Asks the main view model to export the board in the given format.
/// </summary>
public sealed record RequestExportMessage(ExportFormat Format);
