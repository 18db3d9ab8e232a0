/*
 * Reasons given to FailedToShowAd: Limit when the placement cooldown blocks a show, NoFill when no
 * target showed.
 */
namespace BELLERIA.Advertisement
{
    public enum FDAdError
    {
        Unknown,
        Limit,
        NoFill
    }
}
