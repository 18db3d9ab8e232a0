/*
 * Describes one provider's ad unit for one placement; it is read-only after construction and built
 * only through Create. Identifier joins the provider name and the placement identifier with a
 * hyphen and labels the entity log lines.
 */
namespace BELLERIA.Advertisement
{
    public class FDAdUnit
    {
        #region Properties

        private string m_Provider;
        public string Provider
        {
            get { return m_Provider; }
        }

        private FDAdPlacement m_Placement;
        public FDAdPlacement Placement
        {
            get { return m_Placement; }
        }

        private FDAdType m_AdType;
        public FDAdType AdType
        {
            get { return m_AdType; }
        }

        private string m_UnitID;
        public string UnitID
        {
            get { return m_UnitID; }
        }

        /// <summary>
        /// Example: provider "test" and placement identifier "main" give "test-main". The value is
        /// rebuilt on each read.
        /// </summary>
        public string Identifier
        {
            get { return string.Format("{0}-{1}", m_Provider, m_Placement.Identifier); }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Private so that instances come only from Create.
        /// </summary>
        private FDAdUnit(FDAdPlacement placement, string provider, string unitID, FDAdType adType)
        {
            m_Placement = placement;
            m_Provider = provider;
            m_AdType = adType;
            m_UnitID = unitID;
        }

        #endregion

        #region Public Static Methods

        public static FDAdUnit Create(FDAdPlacement placement, string provider, string unitID, FDAdType type)
        {
            return new FDAdUnit(placement, provider, unitID, type);
        }

        #endregion
    }
}
