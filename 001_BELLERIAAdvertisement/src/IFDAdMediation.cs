/*
 * Contract for a per-placement mediation: the advertisement calls Cache, HasAd and Show, and unit
 * entities call TryShow and the Ad callbacks through their Dispatcher.
 */
using System.Collections.Generic;

namespace BELLERIA.Advertisement
{
    public interface IFDAdMediation
    {
        IFDAdvertisement Advertisement { get; }
        FDAdPlacement Placement { get; }
        List<FDAdTarget> Targets { get; }
        bool IsLoading { get; }

        void Cache();
        bool HasAd(double frequencyLimit);
        void Show(IFDAdMediationDelegate handler, double frequencyLimit);
        void TryShow();
        void AdDidComplete(FDAdUnit adUnit);
        void AdWillBegin(FDAdUnit adUnit);
        void AdDidFinish(FDAdUnit adUnit);
        void AdDidBegin(FDAdUnit adUnit);
        void UpdateTargets(List<FDAdTarget> targets);
    }
}
