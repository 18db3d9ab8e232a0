/*
 * Static PlayerPrefs storage for each placement, under keys formatted with the placement
 * identifier. It stores the targets list as JSON, the time targets were last updated, and the time
 * an ad last played. Both times are strings of seconds since the Unix epoch in UTC.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using System.Text;

namespace BELLERIA.Advertisement
{
    public static class FDAdvertisementInfo
    {
        public static readonly DateTime DateTime1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        private static readonly string UPDATED_TIME_KEY = "fd-advertisement-{0}-updated_time";
        private static readonly string TARGETS_KEY = "fd-advertisement-{0}-targets";
        private static readonly string PLAYED_TIME_KEY = "fd-advertisement-{0}-played_time";

        public static double SecondsSince1970UTC
        {
            get
            {
                TimeSpan span = (DateTime.UtcNow - FDAdvertisementInfo.DateTime1970);
                return span.TotalSeconds;
            }
        }

        /// <summary>
        /// Returns true when the stored value cannot be parsed, when the clock reads earlier than
        /// the stored time, or when more than updateFrequency seconds have passed. A missing key
        /// reads as "0", which counts as long ago.
        /// </summary>
        public static bool NeedUpdateTargets(string placement, double updateFrequency)
        {
            double updatedTime = 0;
            try
            {
                updatedTime = double.Parse(PlayerPrefs.GetString(string.Format(UPDATED_TIME_KEY, placement), "0"));
            }
            catch (Exception)
            {
                return true;
            }

            double timeSinceNow = SecondsSince1970UTC;
            return timeSinceNow < updatedTime || timeSinceNow - updatedTime > updateFrequency;
        }

        public static void SetTargetsUpdatedTime(string placement, double updatedTime)
        {
            PlayerPrefs.SetString(string.Format(UPDATED_TIME_KEY, placement), updatedTime.ToString());
            PlayerPrefs.Save();
        }

        public static List<FDAdTarget> GetTargets(string placement)
        {
            // Returns null both when nothing is stored and when an empty string is stored;
            // CreatePlacement then uses its defaults.
            string json = PlayerPrefs.GetString(string.Format(TARGETS_KEY, placement), null);
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            FDAdTargetJson obj = JsonUtility.FromJson<FDAdTargetJson>(json);
            return obj.Targets;
        }

        public static void SetTargets(string placement, List<FDAdTarget> targets)
        {
            FDAdTargetJson obj = new FDAdTargetJson();
            obj.Targets = targets;
            PlayerPrefs.SetString(string.Format(TARGETS_KEY, placement), JsonUtility.ToJson(obj));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Same rule as NeedUpdateTargets, applied to the last play time. Example: played at 5000
        /// with limit 600 gives false at 5300 and true at 5601. A limit of 0 allows play as soon as
        /// any time has passed.
        /// </summary>
        public static bool CanPlay(string placement, double frequencyLimit)
        {
            double playTime = 0;
            try
            {
                playTime = double.Parse(PlayerPrefs.GetString(string.Format(PLAYED_TIME_KEY, placement), "0"));
            }
            catch (Exception)
            {
                return true;
            }

            double timeSinceNow = SecondsSince1970UTC;
            return timeSinceNow < playTime || timeSinceNow - playTime > frequencyLimit;
        }

        public static void SetPlayed(string placement, double playedTime)
        {
            PlayerPrefs.SetString(string.Format(PLAYED_TIME_KEY, placement), playedTime.ToString());
            PlayerPrefs.Save();
        }
    }
}
