namespace ZenteVia.Presentation.Services;

/// <summary>
/// Maps footprint ids to the short icon labels shown in lists.
/// </summary>
public interface IComponentIconResolver
{
    string ResolveIcon(string footprintId);
}
