using ZenteVia.Domain.Models;

namespace ZenteVia.Presentation.Rendering;

/// <summary>
/// Renders library thumbnails of footprints as PNG images.
/// </summary>
public interface IComponentPreviewRenderer
{
    byte[] RenderPreviewPng(ComponentDefinition footprint, int width = 96, int height = 72);

    /// <summary>
    /// Drops the cached images of one footprint, or of all footprints when none is given.
    /// </summary>
    void Invalidate(string? footprintId = null);
}
