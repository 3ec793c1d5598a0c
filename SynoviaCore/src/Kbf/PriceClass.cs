/*
 * Defines the price classes as byte values numbered 0 through 23 with no gaps. Because the
 * underlying type is byte, every value fits in one byte. Free, at 0, is the value a default or
 * zero-initialised PriceClass holds.
 */
namespace Synovia.Core.Kbf
{
    public enum PriceClass : byte
    {
        Free                    = 0,
        MatchUpdate             = 1,
        MatchCurve              = 2,
        MatchCustom             = 3,
        MatchMemory             = 4,
        MatchPanel              = 5,
        MatchPin                = 6,
        MatchLog                = 7,
        WiseThin                = 8,
        WiseThinA               = 9,
        WiseRoot                = 10,
        WiseRootA               = 11,
        WisePenetration         = 12,
        WisePenetrationA        = 13,
        WiseFusion              = 14,
        Mma                     = 15,
        MatchUpdateFree         = 16,
        MatchCurveFree          = 17,
        MatchArcVoltage         = 18,
        StainlessSteelPackage   = 19,
        CoredWiresPackage       = 20,
        WiseRootPackage         = 21,
        MatchReport             = 22,
        /// <summary>
        /// The numbers do not follow the name grouping. WiseFusionA takes the next free value, 23,
        /// instead of sitting next to WiseFusion at 14.
        /// </summary>
        WiseFusionA             = 23
    }
}
