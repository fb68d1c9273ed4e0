/*
 * Holds a board project's state: its size, an optional outline path, and its component and trace
 * lists. The accessors pass values straight through to the fields without any validation.
 */
namespace ZenteVia.Domain.Models;

/// <summary>
/// Board defaults to 50.8 by 50.8 (PcbDefaults); the setters take any value, including zero or negative sizes.
/// </summary>
public sealed class ProjectData
{
    private float boardWidth = Constants.PcbDefaults.DefaultBoardWidthMm;
    private float boardHeight = Constants.PcbDefaults.DefaultBoardHeightMm;
    /// <summary>
    /// Stays null until assigned, and nothing here checks the path.
    /// </summary>
    private string? boardOutlinePath;
    /// <summary>
    /// Both lists start empty. Their setters swap the whole reference, so a caller still holding
    /// the old list edits one the project no longer uses.
    /// </summary>
    private List<ComponentData> components = new();
    private List<TraceData> traces = new();

    public float BoardWidth
    {
        get => boardWidth;
        set => boardWidth = value;
    }

    public float BoardHeight
    {
        get => boardHeight;
        set => boardHeight = value;
    }

    public string? BoardOutlinePath
    {
        get => boardOutlinePath;
        set => boardOutlinePath = value;
    }

    public List<ComponentData> Components
    {
        get => components;
        set => components = value;
    }

    public List<TraceData> Traces
    {
        get => traces;
        set => traces = value;
    }
}
