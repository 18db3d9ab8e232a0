/*
 * One provider's loadable unit for a placement; TryShow returning false means the mediation tries
 * the next target.
 */
namespace BELLERIA.Advertisement
{
    public interface IFDAdUnitEntity: IFDAdPlayable
    {
        IFDAdMediation Dispatcher { get; set; }
        IFDAdProvider Provider { get; }

        bool TryShow(bool useCachedOnly);
        void CacheAd();
        bool HasAd();
    }
}
