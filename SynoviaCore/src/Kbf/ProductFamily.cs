/*
 * Defines the product families as byte values, so every member must stay within 0 to 255. Generic,
 * at 0, is the default value.
 */
namespace Synovia.Core.Kbf
{
    public enum ProductFamily : byte
    {
        Generic                = 0,
        Kempomat               = 1,
        Kempoweld              = 2,
        MinarcMigAdaptive      = 3,
        KempactMig             = 4,
        KempactPulse           = 5,
        FastMigBasic           = 6,
        FastMigSynergic        = 7,
        FastMigPulse           = 8,
        MinarcTig              = 9,
        MastertigACDC          = 10,
        MastertigMls           = 11,
        MastertigMlsACDC       = 12,
        Hemi                   = 13,
        Minarc                 = 14,
        Master                 = 15,
        MasterMls              = 16,
        /// <summary>
        /// The numbering is sparse: 17 and 19 are skipped here, and 27 to 31, 36 to 38 and 40 to
        /// 207 are unused. Casting an unlisted byte to this enum gives an unnamed value.
        /// </summary>
        KempArc                = 18,
        ArcFeed                = 20,
        KempGouge              = 21,
        PerfectMig             = 22,
        KempArcPulse           = 23,
        XiM                    = 24,
        IndiaMig               = 25,
        SynoviaArcSystem        = 26,
        KoMig                  = 32,
        MinarcMigEvo           = 33,
        MinarcEvo              = 34,
        FastMigX               = 35,
        Cecilia                = 39,
        /// <summary>
        /// The two highest members, 208 and 209, lie far above the rest but still fit in a byte.
        /// </summary>
        FastMigKempArcSynergic = 208,
        FastMigKempArcPulse    = 209
    }
}
