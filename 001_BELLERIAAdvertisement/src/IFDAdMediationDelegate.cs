/*
 * Receives a mediation's playback events; FailedToShowAd ends a show request that produced no ad.
 */
namespace BELLERIA.Advertisement
{
    public interface IFDAdMediationDelegate
    {
        void AdDidComplete(IFDAdMediation dispatcher, FDAdUnit adUnit);
        void AdWillBegin(IFDAdMediation dispatcher, FDAdUnit adUnit);
        void AdDidBegin(IFDAdMediation dispatcher, FDAdUnit adUnit);
        void AdDidFinish(IFDAdMediation dispatcher, FDAdUnit adUnit);
        void FailedToShowAd(IFDAdMediation dispatcher, FDAdError error);
    }
}
