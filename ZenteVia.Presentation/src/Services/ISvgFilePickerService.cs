/*
 * Asynchronously lets the user pick an SVG file and returns its content, or null.
 */
using System.Threading.Tasks;

namespace ZenteVia.Presentation.Services;

public interface ISvgFilePickerService
{
    Task<string?> PickSvgContentAsync();
}
