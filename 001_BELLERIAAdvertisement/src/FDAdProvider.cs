/*
 * Holds one provider's unit entities keyed by placement and passes Pause and Resume on to every
 * entity. Each entity is built through the overridable CreateAdEntity, so a subclass can return
 * its own entity type.
 */
using System.Collections.Generic;

namespace BELLERIA.Advertisement
{
    public class FDAdProvider : IFDAdProvider
    {
        #region Properties

        private string m_Provider;
        public string Provider
        {
            get { return m_Provider; }
        }

        private Dictionary<FDAdPlacement, IFDAdUnitEntity> m_Units = new Dictionary<FDAdPlacement, IFDAdUnitEntity>();

        public IFDAdvertisement Advertisement
        {
            get;
            set;
        }

        #endregion

        #region Ctor

        public FDAdProvider(string provider)
        {
            m_Provider = provider;
        }

        #endregion

        #region Public Methods

        public void Pause()
        {
            foreach (var pair in m_Units)
            {
                pair.Value.Pause();
            }
        }

        public void Resume()
        {
            foreach (var pair in m_Units)
            {
                pair.Value.Resume();
            }
        }

        public IFDAdProvider AddUnit(FDAdUnit unit)
        {
            // Dictionary.Add throws if this placement already has a unit. Returns this so that
            // AddUnit calls can be chained.
            m_Units.Add(unit.Placement, CreateAdEntity(unit));
            return this;
        }

        public virtual IFDAdUnitEntity CreateAdEntity(FDAdUnit unit)
        {
            return new FDAdUnitEntityBase(this, unit);
        }

        public IFDAdUnitEntity GetUnitEntity(FDAdPlacement placement)
        {
            // Returns null for a placement with no unit, which the mediation treats as a target to
            // skip.
            return m_Units.ContainsKey(placement) ? m_Units[placement] : null;
        }

        #endregion
    }
}
