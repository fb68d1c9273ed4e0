/*
 * Each normalizer writes the numeric arguments of one or more SVG path commands into a
 * StringBuilder, shifting positions by minX/minY so coordinates become relative to that origin and
 * rounding every number to four decimals. Each value is prefixed with a space; the command letter
 * itself is not written here. Lowercase relative commands other than z have no dedicated
 * normalizer, so through the registry they reach DefaultPathNormalizer and are written unshifted.
 */
using System.Collections.Generic;
using System.Text;
using InvariantFormatting;

namespace ZenteVia.Application.Services.SvgOutline.Normalizers;

public sealed class ArcNormalizer : ISvgPathCommandNormalizer
{
    public IReadOnlyCollection<char> SupportedCommands => _supportedCommands;

    public void Normalize(IReadOnlyList<float> args, float minX, float minY, StringBuilder sb)
    {
        // The guard admits only complete seven-value groups: with 9 arguments one group at i = 0
        // is written and the last two values are dropped.
        for (int i = 0; i <= args.Count - 7; i += 7)
        {
            // Radii and rotation are lengths and an angle, so unlike the end point they are not
            // shifted.
            float rx = args[i];
            float ry = args[i + 1];
            float rotation = args[i + 2];
            float largeArc = args[i + 3];
            float sweep = args[i + 4];
            float endX = args[i + 5] - minX;
            float endY = args[i + 6] - minY;
            // The flags are truncated to int, so 1.0 is written as "1" rather than as a formatted
            // float.
            sb.Append(' ').Append(InvariantFloatFormatter.FormatRounded(rx)).Append(' ').Append(InvariantFloatFormatter.FormatRounded(ry)).Append(' ').Append(InvariantFloatFormatter.FormatRounded(rotation)).Append(' ').Append((int)largeArc).Append(' ').Append((int)sweep).Append(' ').Append(InvariantFloatFormatter.FormatRounded(endX)).Append(' ').Append(InvariantFloatFormatter.FormatRounded(endY));
        }
    }

    private readonly IReadOnlyCollection<char> _supportedCommands = ['A'];
}

public sealed class ClosePathNormalizer : ISvgPathCommandNormalizer
{
    public IReadOnlyCollection<char> SupportedCommands => _supportedCommands;

    public void Normalize(IReadOnlyList<float> args, float minX, float minY, StringBuilder sb)
    {
        // Close path command does not require any arguments or normalization.
    }

    private readonly IReadOnlyCollection<char> _supportedCommands = ['Z', 'z'];
}

public sealed class CubicBezierNormalizer : ISvgPathCommandNormalizer
{
    public IReadOnlyCollection<char> SupportedCommands => _supportedCommands;

    public void Normalize(IReadOnlyList<float> args, float minX, float minY, StringBuilder sb)
    {
        // Each six-value group holds two control points and an end point, all shifted; a short
        // trailing group is dropped.
        for (int i = 0; i <= args.Count - 6; i += 6)
        {
            float c1_x = args[i] - minX;
            float c1_y = args[i + 1] - minY;
            float c2_x = args[i + 2] - minX;
            float c2_y = args[i + 3] - minY;
            float endX = args[i + 4] - minX;
            float endY = args[i + 5] - minY;
            sb.Append(' ').Append(InvariantFloatFormatter.FormatRounded(c1_x)).Append(' ').Append(InvariantFloatFormatter.FormatRounded(c1_y)).Append(' ').Append(InvariantFloatFormatter.FormatRounded(c2_x)).Append(' ').Append(InvariantFloatFormatter.FormatRounded(c2_y)).Append(' ').Append(InvariantFloatFormatter.FormatRounded(endX)).Append(' ').Append(InvariantFloatFormatter.FormatRounded(endY));
        }
    }

    private readonly IReadOnlyCollection<char> _supportedCommands = ['C'];
}

public sealed class DefaultPathNormalizer : ISvgPathCommandNormalizer
{
    public IReadOnlyCollection<char> SupportedCommands => _supportedCommands;

    public void Normalize(IReadOnlyList<float> args, float minX, float minY, StringBuilder sb)
    {
        // Every argument is written without any minX/minY shift, whatever command it belongs to.
        foreach (float arg in args)
        {
            sb.Append(' ').Append(InvariantFloatFormatter.FormatRounded(arg));
        }
    }

    /// <summary>
    /// The empty set means Register maps no letter to this class; it is reached only as the
    /// registry's fallback.
    /// </summary>
    private readonly IReadOnlyCollection<char> _supportedCommands = [];
}

public sealed class HorizontalLineNormalizer : ISvgPathCommandNormalizer
{
    public IReadOnlyCollection<char> SupportedCommands => _supportedCommands;

    public void Normalize(IReadOnlyList<float> args, float minX, float minY, StringBuilder sb)
    {
        // H carries x values only, so each one is shifted by minX alone.
        for (int i = 0; i < args.Count; ++i)
        {
            float x = args[i] - minX;
            sb.Append(' ').Append(InvariantFloatFormatter.FormatRounded(x));
        }
    }

    private readonly IReadOnlyCollection<char> _supportedCommands = ['H'];
}

public sealed class MoveAndLineNormalizer : ISvgPathCommandNormalizer
{
    public IReadOnlyCollection<char> SupportedCommands => _supportedCommands;

    public void Normalize(IReadOnlyList<float> args, float minX, float minY, StringBuilder sb)
    {
        // Arguments are taken as x,y pairs; the guard drops an odd trailing value, e.g. with 5
        // arguments pairs at 0 and 2 are written and index 4 is skipped.
        for (int i = 0; i < args.Count - 1; i += 2)
        {
            float x = args[i] - minX;
            float y = args[i + 1] - minY;
            sb.Append(' ').Append(InvariantFloatFormatter.FormatRounded(x)).Append(' ').Append(InvariantFloatFormatter.FormatRounded(y));
        }
    }

    /// <summary>
    /// Q, S and T arguments are also sequences of x,y pairs, so the same pairwise shift fits all
    /// five letters.
    /// </summary>
    private readonly IReadOnlyCollection<char> _supportedCommands = ['M', 'L', 'Q', 'S', 'T'];
}

public sealed class VerticalLineNormalizer : ISvgPathCommandNormalizer
{
    public IReadOnlyCollection<char> SupportedCommands => _supportedCommands;

    public void Normalize(IReadOnlyList<float> args, float minX, float minY, StringBuilder sb)
    {
        for (int i = 0; i < args.Count; ++i)
        {
            // V carries y values only, so each one is shifted by minY alone.
            float y = args[i] - minY;
            sb.Append(' ').Append(InvariantFloatFormatter.FormatRounded(y));
        }
    }

    private readonly IReadOnlyCollection<char> _supportedCommands = ['V'];
}
