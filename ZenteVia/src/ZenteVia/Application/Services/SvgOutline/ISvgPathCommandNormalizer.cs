/*
 * Contract for a handler of some SVG path commands that writes its output into a shared
 * StringBuilder.
 */
using System.Text;

namespace ZenteVia.Application.Services.SvgOutline;

public interface ISvgPathCommandNormalizer
{
    IReadOnlyCollection<char> SupportedCommands { get; }
    void Normalize(IReadOnlyList<float> args, float minX, float minY, StringBuilder sb);
}
