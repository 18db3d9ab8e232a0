/*
 * Serializable target entries; FDAdTargetJson wraps the list as the object root that JsonUtility
 * reads and writes.
 */
using System.Collections.Generic;

namespace BELLERIA.Advertisement
{
    [System.Serializable]
    public class FDAdTargetJson
    {
        public List<FDAdTarget> Targets;
    }

    [System.Serializable]
    public class FDAdTarget
    {
        public string Provider;
        public double Frequency;
        public double LastShown;
        public bool UseCachedOnly;
    }
}
