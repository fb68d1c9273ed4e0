namespace ZenteVia.Presentation.Services;

/// <summary>
/// Reads a rotation angle in degrees from a command parameter of any supported type.
/// </summary>
public interface IAngleParameterParser
{
    /// <summary>
    /// Returns false, with degrees 0, when the parameter holds no readable angle.
    /// </summary>
    bool TryGetAngle(object? parameter, out float degrees);
}
