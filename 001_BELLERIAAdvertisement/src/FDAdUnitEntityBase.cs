/*
 * Base state machine for one loadable ad unit, driven by loading, loaded and playing flags plus a
 * request to show once loading ends. CacheAd and TryShow start LoadAd. LoadAd, ShowAd and
 * DismissAd are virtual, and here they only log and set flags. Load results and playback events
 * enter through the protected AdDidLoad, FailToLoadAd and Ad methods, which forward to the
 * mediation set as Dispatcher.
 */
using System;

namespace BELLERIA.Advertisement
{
    public class FDAdUnitEntityBase : IFDAdUnitEntity
    {
        #region Properties

        public IFDAdMediation Dispatcher { get; set; }

        protected bool m_IsAdLoading = false;
        protected bool m_IsAdLoaded = false;
        protected bool m_IsAdPlaying = false;
        /// <summary>
        /// Set when TryShow accepted a show while no ad was ready. AdDidLoad then shows at once,
        /// and FailToLoadAd hands control back to the mediation.
        /// </summary>
        protected bool m_ShowOnLoaded = false;

        private IFDAdProvider m_Provider;
        public IFDAdProvider Provider
        {
            get { return m_Provider; }
        }

        protected FDAdUnit m_AdUnit;

        #endregion

        public FDAdUnitEntityBase(IFDAdProvider provider, FDAdUnit unit)
        {
            m_Provider = provider;
            m_AdUnit = unit;
        }

        #region Public Methods

        /// <summary>
        /// Does nothing while a load is running, an ad is playing or one is already loaded, so
        /// repeated Cache calls start at most one load.
        /// </summary>
        public void CacheAd()
        {
            if (!m_IsAdLoading && !m_IsAdPlaying && !HasAd())
            {
                System.Console.WriteLine("[BELLERIA:Ad] Start loading ad: " + m_AdUnit.Identifier);
                m_IsAdLoading = true;
                LoadAd();
            }
        }

        public virtual bool HasAd()
        {
            return m_IsAdLoaded;
        }

        /// <summary>
        /// Returns false only when the mediation should move on: the unit is playing, or it has no
        /// loaded ad and useCachedOnly is set. True means the unit owns the request. It either
        /// showed now or will show when its pending or newly started load finishes.
        /// </summary>
        public bool TryShow(bool useCachedOnly)
        {
            if (m_IsAdPlaying)
            {
                System.Console.WriteLine(string.Format("[BELLERIA:Ad] {0} is still playing, try next.", m_AdUnit.Identifier));
                return false;
            }
            else if (m_IsAdLoaded)
            {
                ShowAd();
                return true;
            }
            else
            {
                if (useCachedOnly)
                {
                    System.Console.WriteLine(string.Format("[BELLERIA:Ad] {0} uses cache only and is not ready, try next.", m_AdUnit.Identifier));
                    return false;
                }
                else if (m_IsAdLoading)
                {
                    m_ShowOnLoaded = true;
                    System.Console.WriteLine(string.Format("[BELLERIA:Ad] {0} is loading ad, wait for it...", m_AdUnit.Identifier));
                    return true;
                }
                else
                {
                    m_ShowOnLoaded = true;
                    LoadAd();
                    return true;
                }
            }
        }

        #endregion

        #region Handled Things

        public virtual void Resume()
        {
        }

        public virtual void Pause()
        {
        }

        protected void AdDidBegin()
        {
            Dispatcher.AdDidBegin(m_AdUnit);
        }

        protected void AdWillBegin()
        {
            Dispatcher.AdWillBegin(m_AdUnit);
        }

        /// <summary>
        /// DismissAd runs first, so in the base class the flags are already cleared when the
        /// handler's AdDidFinish runs.
        /// </summary>
        protected void AdDidFinish()
        {
            DismissAd();
            Dispatcher.AdDidFinish(m_AdUnit);
        }

        protected void AdDidComplete()
        {
            Dispatcher.AdDidComplete(m_AdUnit);
        }

        protected void FailToLoadAd()
        {
            System.Console.WriteLine(string.Format("[BELLERIA:Ad] Failed to load {0} ad.", m_AdUnit.Identifier));
            DismissAd();
            if (m_ShowOnLoaded)
            {
                m_ShowOnLoaded = false;
                // Resumes the mediation's queue at the next target, but only if this unit had
                // promised to show.
                Dispatcher.TryShow();
            }
        }

        protected void AdDidLoad()
        {
            System.Console.WriteLine(string.Format("[BELLERIA:Ad] {0} ad did load.", m_AdUnit.Identifier));
            m_IsAdLoaded = true;
            m_IsAdLoading = false;
            if (m_ShowOnLoaded)
            {
                m_ShowOnLoaded = false;
                ShowAd();
            }
            else
            {
                // A load with no pending show raises StatusDidChange on the advertisement instead.
                Provider.Advertisement.NotifyStatusDidChange();
            }
        }

        protected virtual void ShowAd()
        {
            System.Console.WriteLine(string.Format("[BELLERIA:Ad] Start showing {0} ad.", m_AdUnit.Identifier));
            // AdWillBegin runs before m_IsAdPlaying is set, so the mediation marks the target
            // played and clears its loading state first.
            AdWillBegin();
            m_IsAdPlaying = true;
        }

        protected virtual void LoadAd()
        {
            System.Console.WriteLine(string.Format("[BELLERIA:Ad] Start loading {0} ad.", m_AdUnit.Identifier));
            m_IsAdLoading = true;
        }

        protected virtual void DismissAd()
        {
            System.Console.WriteLine(string.Format("[BELLERIA:Ad] Dismiss {0} ad.", m_AdUnit.Identifier));
            m_IsAdLoading = false;
            m_IsAdLoaded = false;
            m_IsAdPlaying = false;
        }

        #endregion
    }
}
