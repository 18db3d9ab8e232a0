/*
 * Runs a waterfall over one placement's targets. Show copies the targets into a queue, and TryShow
 * takes them in list order. It skips targets with no unit entity, targets still inside their
 * frequency window, and units whose own TryShow returns false. The unit that accepts calls back
 * through this object as its Dispatcher, and each callback is passed on to the handler stored by
 * Show. An empty queue reports NoFill instead.
 */
using System.Collections.Generic;

namespace BELLERIA.Advertisement
{
    public class FDAdMediation : IFDAdMediation
    {
        #region Properties

        private FDAdPlacement m_Placement;
        public FDAdPlacement Placement
        {
            get { return m_Placement; }
        }

        private bool m_IsLoading = false;

        public bool IsLoading
        {
            get { return m_IsLoading; }
        }

        private List<FDAdTarget> m_Targets = new List<FDAdTarget>();

        public List<FDAdTarget> Targets
        {
            get { return m_Targets; }
        }

        /// <summary>
        /// Working copy for one Show call; a unit that fails to load calls TryShow to continue with
        /// the remaining targets.
        /// </summary>
        private Queue<FDAdTarget> m_TargetQueue = new Queue<FDAdTarget>();
        
        /// <summary>
        /// Kept from Show because TryShow takes no arguments when a unit calls it back.
        /// </summary>
        private double m_FrequencyLimit = 0;

        private IFDAdMediationDelegate m_Handler;

        private IFDAdvertisement m_Advertisement;
        public IFDAdvertisement Advertisement
        {
            get { return m_Advertisement; }
        }

        #endregion

        #region Ctor

        public FDAdMediation(FDAdPlacement placement, IFDAdvertisement advertisement)
        {
            m_Placement = placement;
            m_Advertisement = advertisement;
        }

        #endregion

        #region Public Methods

        public void Cache()
        {
            foreach (var target in m_Targets)
            {
                IFDAdUnitEntity ad = m_Advertisement.GetUnitEntity(target.Provider, m_Placement);
                if (ad != null)
                {
                    ad.CacheAd();
                }
            }
        }

        /// <summary>
        /// Returns true at the first target whose unit has a loaded ad and is outside its window.
        /// The window is the larger of frequencyLimit and Frequency, counted from LastShown.
        /// Example: Frequency 60, limit 30, LastShown 1000, now 1040: the window ends at 1060, so
        /// this target is skipped and the next is checked. Frequency 0, a negative limit or a
        /// LastShown that is not in the past turns the window off.
        /// </summary>
        public bool HasAd(double frequencyLimit)
        {
            double currentTime = FDAdvertisementInfo.SecondsSince1970UTC;
            foreach (var target in m_Targets)
            {
                IFDAdUnitEntity ad = m_Advertisement.GetUnitEntity(target.Provider, m_Placement);
                if (ad != null)
                {
                    if (ad.HasAd())
                    {
                        if (target.Frequency > 0 && currentTime > target.LastShown && frequencyLimit >= 0)
                        {
                            double fr = System.Math.Max(frequencyLimit, target.Frequency);
                            if (currentTime < target.LastShown + fr)
                            {
                                continue;
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each call restarts from the first target with a fresh queue. The handler and limit are
        /// stored first so that callbacks fired synchronously by the first unit already reach them.
        /// </summary>
        public void Show(IFDAdMediationDelegate handler, double frequencyLimit)
        {
            m_FrequencyLimit = frequencyLimit;
            m_IsLoading = true;
            m_Handler = handler;
            if (m_TargetQueue != null)
            {
                m_TargetQueue.Clear();
            }
            m_TargetQueue = new Queue<FDAdTarget>(m_Targets);
            TryShow();
        }

        /// <summary>
        /// Each rejection recurses to the next target, so the recursion depth grows with the number
        /// of targets. Once a unit returns true this pass ends. The result then arrives through
        /// that unit's callbacks, or through a later TryShow if its load fails.
        /// </summary>
        public void TryShow()
        {
            if (m_TargetQueue.Count > 0)
            {
                FDAdTarget target = m_TargetQueue.Dequeue();
                IFDAdUnitEntity ad = m_Advertisement.GetUnitEntity(target.Provider, m_Placement);
                if (ad == null)
                {
                    this.TryShow();
                    return;
                }

                // Set before the unit's TryShow, because ShowAd can call AdWillBegin
                // synchronously.
                ad.Dispatcher = this;
                double currentTime = FDAdvertisementInfo.SecondsSince1970UTC;
                if (target.Frequency > 0 && currentTime > target.LastShown && m_FrequencyLimit >= 0)
                {
                    double fr = System.Math.Max(m_FrequencyLimit, target.Frequency);
                    if (currentTime < target.LastShown + fr)
                    {
                        System.Console.WriteLine(string.Format("[BELLERIA:Ad] Ad unit {0} already shown recently due to threshold: {1} secs.", target.Provider, target.Frequency));
                        this.TryShow();
                        return;
                    }
                }

                if (!ad.TryShow(target.UseCachedOnly))
                {
                    TryShow();
                    return;
                }
            }
            else
            {
                m_IsLoading = false;
                if (m_Handler != null)
                {
                    m_Handler.FailedToShowAd(this, FDAdError.NoFill);
                }
            }
        }

        public void AdDidComplete(FDAdUnit adUnit)
        {
            if (m_Handler != null)
            {
                m_Handler.AdDidComplete(this, adUnit);
            }
        }

        public void AdDidFinish(FDAdUnit adUnit)
        {
            m_IsLoading = false;
            if (m_Handler != null)
            {
                m_Handler.AdDidFinish(this, adUnit);
            }
        }

        public void AdWillBegin(FDAdUnit adUnit)
        {
            m_IsLoading = false;
            if (m_Handler != null)
            {
                m_Handler.AdWillBegin(this, adUnit);
            }
            // Starts this target's frequency window for later HasAd and TryShow checks.
            MarkTargetPlayed(adUnit.Provider);
        }
        public void AdDidBegin(FDAdUnit adUnit)
        {
            if (m_Handler != null)
            {
                m_Handler.AdDidBegin(this, adUnit);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Updates the first target with this provider name in memory at once. Saving the targets
        /// and the placement's play time is queued to the Unity main thread.
        /// </summary>
        private void MarkTargetPlayed(string provider)
        {
            FDAdTarget target = m_Targets.Find(delegate(FDAdTarget obj)
            {
                return obj.Provider == provider;
            });

            if (target != null)
            {
                target.LastShown = FDAdvertisementInfo.SecondsSince1970UTC;
                m_Advertisement.UnityBehav.ExecuteOnUnityMainThread(() =>
                {
                    FDAdvertisementInfo.SetTargets(m_Placement.Identifier, m_Targets);
                    FDAdvertisementInfo.SetPlayed(m_Placement.Identifier, target.LastShown);
                });
            }
        }

        /// <summary>
        /// Replaces the list reference; a Show already in progress keeps its queue built from the
        /// old list.
        /// </summary>
        public void UpdateTargets(List<FDAdTarget> targets)
        {
            m_Targets = targets;
        }

        #endregion
    }
}
