namespace ZenteVia.Application.Services;

public partial class BoardOutlineParser
{
    /// <summary>
    /// Represents a parsed path command and its numerical parameters.
    /// </summary>
    /// <param name="Command">The command character (M, L, Z, C, etc.).</param>
    /// <param name="Values">The numeric parameters of the command.</param>
    private record PathSegment(char Command, List<float> Values);
}
