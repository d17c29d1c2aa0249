/*
 * Shared constants for quality detection: the tiers, where the Android profile JSON sits under
 * streaming assets, the PlayerPrefs key and the name-to-tier map.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Xenon
{   
    public class QualityDefines
    {
        /// <summary>
        /// Low is 0 and each later member counts up by one; NotFound marks "no match" and Count
        /// trails the list.
        /// </summary>
        public enum QualitySetting
        {
            Low = 0,
            MediumLow,
            MediumNoShadow,
            Medium,
            High,
            Ultra,
            NotFound,
            Count
        }

        /// <summary>
        /// Find the json file defining what quality setting to use on Android platforms. 
        /// </summary>
        /// <value>The json file location.</value>
        public static string JsonFileLocation { get { return Application.streamingAssetsPath +"/" + AndroidQualitySettingsFile + ".json"; } }
        public const string AndroidQualitySettingsFile = "AndroidQualityProfiles";

        public const string PlayerPrefKey = "QualityDetection::QualitySetting";

        /// <summary>
        /// Keys are exact, case-sensitive enum names; NotFound and Count have no entry, so a saved
        /// "NotFound" string fails a ContainsKey check.
        /// </summary>
        public static readonly Dictionary<string, QualitySetting> QualityStringToEnumDictionary = new Dictionary<string, QualitySetting>() {
            {"Low", QualitySetting.Low},
            {"MediumLow", QualitySetting.MediumLow},
            {"MediumNoShadow", QualitySetting.MediumNoShadow},
            {"Medium", QualitySetting.Medium},
            {"High", QualitySetting.High},
            {"Ultra", QualitySetting.Ultra}
        };  
    }
}
