/*
 * Single shared registry that connects providers and placements. AddProvider registers providers
 * by name. CreatePlacement builds one FDAdMediation per placement from saved targets or the given
 * defaults. Show, HasAd and Cache hand off to that mediation. Show first applies a placement-wide
 * cooldown based on the saved play time and fails with Limit before any target is tried.
 * Construction creates a lasting GameObject whose behaviour runs queued saves on the Unity main
 * thread and passes pause and resume on to the providers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BELLERIA.Advertisement
{
    public class FDAdvertisement : IFDAdvertisement
    {
        #region Properties

        private FDAdvertisementBehav m_UnityBehav;

        public FDAdvertisementBehav UnityBehav
        {
            get { return m_UnityBehav; }
        }

        /// <summary>
        /// Starts with an empty delegate so that NotifyStatusDidChange can invoke it without a null
        /// check.
        /// </summary>
        public event FDAdvertisementStatusDidChange StatusDidChange = delegate(IFDAdvertisement e)
        {
        };

        protected Dictionary<string, IFDAdProvider> m_Providers = new Dictionary<string, IFDAdProvider>();
        protected Dictionary<FDAdPlacement, IFDAdMediation> m_Placements = new Dictionary<FDAdPlacement, IFDAdMediation>();

        private static volatile FDAdvertisement m_SharedAdvertisement;
        private static object m_SyncRoot = new object();

        /// <summary>
        /// Created on first use, in the same way as FDEventDispatcherCenter.SharedCenter.
        /// </summary>
        public static FDAdvertisement SharedAdvertisement
        {
            get
            {
                // Double-checked locking: the volatile field lets later reads skip the lock, and
                // the inner check stops two first callers from both constructing an instance.
                if (m_SharedAdvertisement == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_SharedAdvertisement == null)
                        {
                            m_SharedAdvertisement = new FDAdvertisement();
                        }
                    }
                }

                return m_SharedAdvertisement;
            }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Protected so that outside code goes through SharedAdvertisement; each construction adds
        /// a new GameObject.
        /// </summary>
        protected FDAdvertisement()
        {
            var obj = new GameObject(@"fd-advertisement");
            m_UnityBehav = obj.AddComponent<FDAdvertisementBehav>();
            m_UnityBehav.Advertisement = this;
        }

        #endregion

        #region IFDAvertisement Implementations

        public IFDAdProvider GetProvider(string provider)
        {
            return m_Providers.ContainsKey(provider) ? m_Providers[provider] : null;
        }

        public IFDAdUnitEntity GetUnitEntity(string provider, FDAdPlacement placement)
        {
            IFDAdProvider prov = GetProvider(provider);
            if (prov != null)
            {
                return prov.GetUnitEntity(placement);
            }

            return null;
        }

        public IFDAdMediation GetMediation(FDAdPlacement placement)
        {
            return m_Placements.ContainsKey(placement) ? m_Placements[placement] : null;
        }

        /// <summary>
        /// Cache, HasAd and Show index the dictionary directly, so an unregistered placement throws
        /// KeyNotFoundException rather than returning null as GetMediation does.
        /// </summary>
        public void Cache(FDAdPlacement placement)
        {
            m_Placements[placement].Cache();
        }

        public bool HasAd(FDAdPlacement placement, double frequencyLimit)
        {
            return m_Placements[placement].HasAd(frequencyLimit);
        }

        /// <summary>
        /// Example: a placement last played at 1000 with frequencyLimit 30. A call at 1020 fails
        /// with Limit. A call at 1031 passes to the mediation, which applies the same limit per
        /// target.
        /// </summary>
        public void Show(FDAdPlacement placement, IFDAdMediationDelegate handler, double frequencyLimit = 0)
        {
            if (!FDAdvertisementInfo.CanPlay(placement.Identifier, frequencyLimit))
            {
                System.Console.WriteLine(string.Format("[BELLERIA:Ad] {0} already shown recently due to threshold: {1} secs.", placement.Identifier, frequencyLimit));
                if (handler != null)
                {
                    handler.FailedToShowAd(m_Placements[placement], FDAdError.Limit);
                }
            }
            else
            {
                m_Placements[placement].Show(handler, frequencyLimit);
            }
        }

        public void Pause()
        {
            foreach (var pair in m_Providers)
            {
                pair.Value.Pause();
            }
        }

        public void Resume()
        {
            foreach (var pair in m_Providers)
            {
                pair.Value.Resume();
            }
        }

        public void AddProvider(IFDAdProvider provider)
        {
            provider.Advertisement = this;
            // Keyed by the provider's name, which must match FDAdTarget.Provider for targets to
            // find it; a duplicate name throws.
            m_Providers.Add(provider.Provider, provider);
        }

        public void CreatePlacement(FDAdPlacement placement, List<FDAdTarget> defaultTargets)
        {
            // Saved targets take priority over the defaults whenever any were saved for this
            // placement.
            List<FDAdTarget> targets = FDAdvertisementInfo.GetTargets(placement.Identifier);
            FDAdMediation mediation = new FDAdMediation(placement, this);
            mediation.UpdateTargets(targets == null ? defaultTargets : targets);
            m_Placements.Add(placement, mediation);
        }

        /// <summary>
        /// True also when no update time was ever saved, because the missing value reads as 0.
        /// </summary>
        public bool NeedUpdateTargets(FDAdPlacement placement, double updateFrequency = 1800)
        {
            return FDAdvertisementInfo.NeedUpdateTargets(placement.Identifier, updateFrequency);
        }

        /// <summary>
        /// Copies LastShown from the current target with the same provider name, so replacing the
        /// list keeps frequency windows running. New providers keep the LastShown they came with.
        /// Saving the list and the update time is queued to the main thread.
        /// </summary>
        public void UpdateTargets(FDAdPlacement placement, List<FDAdTarget> targets)
        {
            List<FDAdTarget> originalTargets = m_Placements[placement].Targets;
            foreach (var target in targets)
            {
                FDAdTarget inTarget = originalTargets.Find(delegate(FDAdTarget obj)
                {
                    return obj.Provider == target.Provider;
                });
                if (inTarget != null)
                {
                    target.LastShown = inTarget.LastShown;
                }
            }
            m_Placements[placement].UpdateTargets(targets);
            m_UnityBehav.ExecuteOnUnityMainThread(()=>{
                 FDAdvertisementInfo.SetTargets(placement.Identifier, targets);
                 FDAdvertisementInfo.SetTargetsUpdatedTime(placement.Identifier, FDAdvertisementInfo.SecondsSince1970UTC);
            });
        }

        public void NotifyStatusDidChange()
        {
            StatusDidChange(this);
        }

        #endregion
    }
}
