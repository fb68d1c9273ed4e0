/*
 * Contract converting an SVG length given in a named unit to millimetres.
 */
namespace ZenteVia.Application.Services.SvgOutline;

public interface ISvgUnitConverter
{
    float ConvertToMm(float value, string unit);
}
