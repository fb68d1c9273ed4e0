namespace ZenteVia.Domain.Constants;

/// <summary>Outline keys stored in a footprint's Shape/Outline.</summary>
public static class OutlineConstants
{
    public static class CanonicalKeys
    {
        /// <summary>
        /// "rect" is also the literal default of ComponentDefinition.Shape, so the two must stay
        /// the same.
        /// </summary>
        public const string Rect = "rect";
        public const string Circle = "circle";
        public const string CutCircle = "cut_circle";
        public const string None = "none";
        public const string Path = "path";
    }
}
