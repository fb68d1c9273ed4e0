namespace ZenteVia.Presentation.Services;

/// <summary>
/// Extracts angle value (degrees) from parameter objects.
/// </summary>
public interface IParameterAngleExtractor
{
    /// <summary>
    /// Returns false when the parameter holds no readable angle.
    /// </summary>
    bool TryExtract(object parameter, out float degrees);
}
