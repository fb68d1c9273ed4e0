/*
 * Contract for reading a board outline from SVG text.
 */
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Application.Services.Interfaces;

public interface IBoardOutlineParser
{
    BoardOutlineResult Parse(string svgContent);
    /// <summary>
    /// When no value is given, chordTolerance defaults to 0.05.
    /// </summary>
    List<List<Vector2>> LinearizePath(string svgPath, float chordTolerance = 0.05f);
}
