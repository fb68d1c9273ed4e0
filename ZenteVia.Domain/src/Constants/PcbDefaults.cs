/*
 * Holds default board, trace, clearance, hole and pad dimensions in millimetres as compile-time
 * constants.
 */
namespace ZenteVia.Domain.Constants
{
    public static class PcbDefaults
    {
        /// <summary>
        /// 2.54 mm equals 0.1 inch, so the 50.8 mm default board spans 20 grid pitches on each
        /// side.
        /// </summary>
        public const float GridPitchMm = 2.54f;
        public const float DefaultBoardWidthMm = 50.8f;
        public const float DefaultBoardHeightMm = 50.8f;
        public const float DefaultTraceWidthMm = 0.4f;
        public const float MinTraceWidthMm = 0.15f;
        public const float MinClearanceMm = 0.2f;
        public const float DefaultHoleRadiusMm = 0.35f;
        public const float DefaultPadRadiusMm = 0.8f;
    }
}
