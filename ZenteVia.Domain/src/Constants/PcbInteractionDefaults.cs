/*
 * Holds the millimetre hit-test radii and selection tolerance used when pointing at pins and
 * handles.
 */
namespace ZenteVia.Domain.Constants
{
    public static class PcbInteractionDefaults
    {
        public const float PinHitRadiusMm = 1.5f;
        public const float HandleHitRadiusMm = 1.2f;
        public const float SelectionToleranceMm = 5.0f;
    }
}
