/*
 * Ad format stored on each FDAdUnit and exposed through AdType.
 */
namespace BELLERIA.Advertisement
{
    public enum FDAdType
    {
        Unknown,
        Interstitial,
        RewardedVideo
    }
}
