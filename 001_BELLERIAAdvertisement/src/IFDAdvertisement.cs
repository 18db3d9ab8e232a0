/*
 * Top-level contract the game uses: register providers and placements, then cache, query and show
 * per placement. StatusDidChange fires when a unit finishes a load with no pending show.
 */
using System.Collections.Generic;

namespace BELLERIA.Advertisement
{
    public delegate void FDAdvertisementStatusDidChange(IFDAdvertisement advertisement);

    public interface IFDAdvertisement : IFDAdPlayable
    {
        void Show(FDAdPlacement placement, IFDAdMediationDelegate handler, double frequencyLimit);
        void Cache(FDAdPlacement placement);
        bool HasAd(FDAdPlacement placement, double frequencyLimit);
        void AddProvider(IFDAdProvider provider);
        IFDAdProvider GetProvider(string provider);
        IFDAdUnitEntity GetUnitEntity(string provider, FDAdPlacement placement);
        IFDAdMediation GetMediation(FDAdPlacement placement);
        void CreatePlacement(FDAdPlacement placement, List<FDAdTarget> defaultTargets);
        bool NeedUpdateTargets(FDAdPlacement placement, double updateFrequency);
        void UpdateTargets(FDAdPlacement placement, List<FDAdTarget> targets);

        event FDAdvertisementStatusDidChange StatusDidChange;
        void NotifyStatusDidChange();
        /// <summary>
        /// Exposes the behaviour so that mediations can queue saves onto the Unity main thread.
        /// </summary>
        FDAdvertisementBehav UnityBehav { get; }
    }
}
