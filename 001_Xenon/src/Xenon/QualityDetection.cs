/*
 * Picks a quality tier for the device by matching its GPU name, vendor, CPU frequency, core count,
 * memory and model against a JSON list of profiles. GetAndCacheQualitySetting first reports any
 * tier saved in PlayerPrefs, then loads the JSON through a DownloadHelper. FileDownloaded runs
 * DetermineQualitySetting on the parsed text, saves the result and reports it again.
 * DetermineQualitySetting filters outer entries with any-keyword rules, then returns the tier of
 * the first nested profile whose rules all pass. The static CachedQualitySetting is shared by all
 * these paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using Json;
using System;

namespace Xenon
{   
    public class QualityDetection
    {
        /// <summary>
        /// NotFound here means no tier has been determined in this session; GetQualitySettingCached
        /// then falls back to PlayerPrefs.
        /// </summary>
        private static QualityDefines.QualitySetting CachedQualitySetting = QualityDefines.QualitySetting.NotFound;
        
        /// <summary>
        /// Can fire twice per GetAndCacheQualitySetting call: at once with the saved tier, then
        /// after the JSON is processed; handlers added after the call miss the first.
        /// </summary>
        public static event Action<QualityDefines.QualitySetting> QualitySettingDeterminedCallback;
        /// <summary>
        /// Raised only when the matched profile has a Tracking member, with a one-line summary of
        /// the device's specs.
        /// </summary>
        public static event Action<string> TrackingCallback;

        public static void GetAndCacheQualitySetting()
        {
            // The saved string must be one of the six tier names; a saved "NotFound" fails here,
            // so no early callback fires.
            if (PlayerPrefs.HasKey(QualityDefines.PlayerPrefKey) && 
                QualityDefines.QualityStringToEnumDictionary.ContainsKey(PlayerPrefs.GetString(QualityDefines.PlayerPrefKey)))
            {
                CachedQualitySetting = QualityDefines.QualityStringToEnumDictionary[PlayerPrefs.GetString(QualityDefines.PlayerPrefKey)];
                
                // Call it for the first time using current data, so we have /something/
                if (QualitySettingDeterminedCallback != null)
                {
                    QualitySettingDeterminedCallback(CachedQualitySetting);
                }
            }

            // Then call it again later if something changed
            GameObject downloadObject = new GameObject("DownloadHandler");
            // DownloadHelper destroys this GameObject after running the callback, so the object
            // lives only for the load.
            DownloadHelper request = downloadObject.AddComponent<DownloadHelper>();
            request.DownloadFile(QualityDefines.JsonFileLocation, FileDownloaded);
        }

        /// <summary>
        /// Order: in-memory cache, then a valid PlayerPrefs name, then NotFound; the PlayerPrefs
        /// value is returned without being written into the cache.
        /// </summary>
        public static QualityDefines.QualitySetting GetQualitySettingCached()
        {
            if (CachedQualitySetting != QualityDefines.QualitySetting.NotFound)
            {
                return CachedQualitySetting;
            }
            if (PlayerPrefs.HasKey(QualityDefines.PlayerPrefKey) &&
                QualityDefines.QualityStringToEnumDictionary.ContainsKey(PlayerPrefs.GetString(QualityDefines.PlayerPrefKey)))
            {
                return QualityDefines.QualityStringToEnumDictionary[PlayerPrefs.GetString(QualityDefines.PlayerPrefKey)];
            }
            else
            {
                return QualityDefines.QualitySetting.NotFound;
            }
        }

        private static void FileDownloaded(string rawTextFile)
        {   
            CachedQualitySetting = DetermineQualitySetting(Json.Parser.Parse(rawTextFile));
            
            // Enum ToString stores the tier name, e.g. "High", which the dictionary maps back on
            // the next launch; a NotFound result is stored too.
            PlayerPrefs.SetString(QualityDefines.PlayerPrefKey, CachedQualitySetting.ToString());
            if (QualitySettingDeterminedCallback != null)
            {
                QualitySettingDeterminedCallback(CachedQualitySetting);
            }
        }

        /// <summary>
        /// Only PlayerPrefs changes: the cache and callbacks are untouched, so
        /// GetQualitySettingCached sees the new value only while the cache still holds NotFound.
        /// </summary>
        public static void CacheQualitySettingFromDataBundle(Value root)
        {
            PlayerPrefs.SetString(QualityDefines.PlayerPrefKey, DetermineQualitySetting(root).ToString());
        }
        
        /// <summary>
        /// Root is an array of entries, each with optional GPU and Vendor filters and a Profiles
        /// array; entries and profiles are tried in file order and the first profile passing every
        /// rule it has wins, so broader profiles belong later.
        /// </summary>
        private static QualityDefines.QualitySetting DetermineQualitySetting(Value root)
        {
            GPUDescription gpu = GetGPUDescription();

            for (int i = 0; i < root.Size; i++)
            {
                Value profile = root[i];
                IList<string> members = profile.MemberNames;

                if(members.Contains("GPU"))
                {
                    Debug.Log("Checking GPU: " + profile["GPU"].AsString);
                }

                // Outer GPU and Vendor rules pass if any space-separated keyword occurs in the
                // lowercased device string; e.g. rule "alpha beta" accepts device "beta 76".
                if (members.Contains("GPU") && !DoesKeywordMatch(gpu.gpu_name, profile["GPU"].AsString, false))
                {
                    continue;
                }
                if (members.Contains("Vendor") && !DoesKeywordMatch(gpu.gpu_vendor, profile["Vendor"].AsString, false))
                {
                    continue;
                }

                // Built from the outer entry's fields now, because profile and members are reused
                // for the nested profiles below.
                string blacklistFoundMessage = string.Empty;
                if (Debug.isDebugBuild)
                {
                    if (members.Contains("Vendor"))
                    {
                        blacklistFoundMessage = blacklistFoundMessage + profile["Vendor"].AsString + " ";
                    }
                    if (members.Contains("GPU"))
                    {
                        blacklistFoundMessage = blacklistFoundMessage + profile["GPU"].AsString + " ";
                    }
                }
                

                Value whitelist = profile["Profiles"];
                for (int j = 0; j < whitelist.Size; j++)
                {
                    // From here profile and members refer to the nested profile, not the outer
                    // entry.
                    profile = whitelist[j];
                    members = profile.MemberNames;

                    if (members.Contains("Vendor") && !DoesKeywordMatch(gpu.gpu_vendor, profile["Vendor"].AsString, false))
                    {
                        continue;
                    }
                    
                    if(members.Contains("GPU"))
                    {
                        Debug.Log("Checking Profile GPU: " + profile["GPU"].AsString);
                    }

                    // Nested GPU rules use CheckComparisonSymbols: a number with + or - compares
                    // model numbers, otherwise every keyword must occur.
                    if (members.Contains("GPU") && !CheckComparisonSymbols(gpu.gpu_name, profile["GPU"].AsString))
                    {                       
                        continue;
                    }
                    // Device numbers become strings so the same digit-extracting comparison
                    // applies; e.g. "1500000+" needs a maximum frequency above 1500000.
                    if (members.Contains("CPUFrequency") && !CheckComparisonSymbols(gpu.cpu_frequency.ToString(), profile["CPUFrequency"].AsString))
                    {
                        continue;
                    }
                    // Memory is system plus graphics memory, so a rule like "3000+" is compared
                    // against the sum.
                    if (members.Contains("Memory") && !CheckComparisonSymbols(gpu.memory_size.ToString(), profile["Memory"].AsString))
                    {
                        continue;
                    }
                    if (members.Contains("CPUCores") && !CheckComparisonSymbols(gpu.cpu_cores.ToString(), profile["CPUCores"].AsString))
                    {
                        continue;
                    }

                    // For the legacy code
                    if (members.Contains("DeviceModel") && !DoesKeywordMatch(SystemInfo.deviceModel.ToLower(), profile["DeviceModel"].AsString, false))
                    {
                        continue;
                    }
                    // Model and name are lowercased before matching because DoesKeywordMatch
                    // lowercases only the keywords.
                    if (members.Contains("DeviceName") && !DoesKeywordMatch(SystemInfo.deviceName.ToLower(), profile["DeviceName"].AsString, false))
                    {
                        continue;
                    }

                    if (Debug.isDebugBuild)
                    {
                        string whitelistFoundMessage = string.Empty;
                        if (members.Contains("Vendor"))
                        {
                            whitelistFoundMessage = whitelistFoundMessage + profile["Vendor"].AsString + " ";
                        }
                        if (members.Contains("GPU"))
                        {
                            whitelistFoundMessage = whitelistFoundMessage + (string.IsNullOrEmpty(profile["GPU"].AsString) ? "Default" : profile["GPU"].AsString) + " ";
                        }
                        if (members.Contains("CPUFrequency"))
                        {
                            whitelistFoundMessage = whitelistFoundMessage + profile["CPUFrequency"].AsString + " ";
                        }
                        if (members.Contains("DeviceModel"))
                        {
                            whitelistFoundMessage = whitelistFoundMessage + profile["DeviceModel"].AsString + " ";
                        }
                        if (members.Contains("DeviceName"))
                        {
                            whitelistFoundMessage = whitelistFoundMessage + profile["DeviceName"].AsString;
                        }
                        Debug.Log("QualityDetection::DetermineQualitySetting. Found in (" + blacklistFoundMessage + "). Profile: " + whitelistFoundMessage);
                    }

                    // Only the presence of a Tracking member matters, not its value; otherwise
                    // debug builds log the same summary instead.
                    if (members.Contains("Tracking") && TrackingCallback != null)
                    {
                        string tracking = "GPU: " + gpu.gpu_name + ". Vendor: " + gpu.gpu_vendor + ". CPU Freq: " + gpu.cpu_frequency + ". Memory: " + gpu.memory_size + ". Device Model: " + SystemInfo.deviceModel + ". Device Name: " + SystemInfo.deviceName;
                        TrackingCallback(tracking);
                    }
                    else if (Debug.isDebugBuild)
                    {
                        Debug.Log("GPU: " + gpu.gpu_name + ". Vendor: " + gpu.gpu_vendor + ". CPU Freq: " + gpu.cpu_frequency + ". Memory: " + gpu.memory_size + ". Device Model: " + SystemInfo.deviceModel + ". Device Name: " + SystemInfo.deviceName);
                    }

                    // The Quality string must be one of the six tier names; any other value makes
                    // the dictionary indexer throw KeyNotFoundException.
                    return QualityDefines.QualityStringToEnumDictionary[profile["Quality"].AsString];
                }
            }            

            //didn't find a match if we are here
            return QualityDefines.QualitySetting.NotFound;
        }

        /// <summary>
        /// Check if a profile can apply the rules.
        /// </summary>
        /// <returns><c>true</c>, if rules match, <c>false</c> otherwise.</returns>
        /// <param name="gpu_description">Device's spec.</param>
        /// <param name="descriptors">Rules. For example ">300", "3" etc.</param>
        private static bool CheckComparisonSymbols(string gpu_description, string descriptors)
        {
            // A missing or empty rule matches every device.
            if (string.IsNullOrEmpty(descriptors))
            {
                return true;
            }

            // Passes only if the device's first number is strictly greater: device "gpu 530"
            // against rule "gpu 500+" gives 530 > 500 and passes, while "530+" fails; words around
            // the number are not compared.
            if (descriptors.Contains("+"))
            {
                if (!IsGPUValueGreaterThanDescriptor(gpu_description, descriptors))
                {
                    return false;
                }
            }
            else if (descriptors.Contains("-"))
            {
                // Passes when the device's number is at most the rule's; any hyphen selects this
                // branch, including one inside a hyphenated name.
                if (IsGPUValueGreaterThanDescriptor(gpu_description, descriptors))
                {
                    return false;
                }
            }
            else if(!DoesKeywordMatch(gpu_description, descriptors, true))
            {
                //didn't match GPU name
                return false;
            }
            return true;
        }


        /// <summary>
        /// With MatchAll false it returns true at the first keyword found and false if none is;
        /// with MatchAll true it returns false at the first missing keyword and true if all are
        /// found. E.g. "foo bar" against "foo 2": any gives true, all gives false.
        /// </summary>
        private static bool DoesKeywordMatch(string searchValue, string descriptors, bool MatchAll)
        {
            // Splitting on single spaces means an empty rule or a doubled space yields an empty
            // keyword, which every string contains.
            string[] keywords = descriptors.Split(' ');
            for (int k = 0; k < keywords.Length; ++k)
            {
                // Only the keyword is lowercased, so callers must pass an already lowercased
                // searchValue.
                if (searchValue.Contains(keywords[k].ToLower()) != MatchAll)
                {
                    return !MatchAll;
                }
            }
         
            return MatchAll;
        }

        /// <summary>
        /// Determines whether the gpu_description is greater than the value after the "+" symbol in the descriptors.
        /// </summary>
        /// <returns><c>true</c> if is GPU value greater than descriptor; otherwise, <c>false</c>.</returns>
        /// <param name="gpu_description">spec.</param>
        /// <param name="descriptors">Descriptors.</param>
        private static bool IsGPUValueGreaterThanDescriptor(string gpu_description, string descriptors)
        {
            // Only the first run of digits counts, and a string without digits counts as -1; e.g.
            // "x530 rev 2" gives 530.
            Match match = Regex.Match(gpu_description, "\\d+");
            // int.Parse throws OverflowException if the digit run exceeds the int range.
            int gpu_number = match.Success ? int.Parse(match.Value) : -1;

            match = Regex.Match(descriptors, "\\d+");
            int descriptors_number = match.Success ? int.Parse(match.Value) : -1;

            if (gpu_number > descriptors_number)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Snapshot of device specs that the rules compare against, filled afresh on each
        /// DetermineQualitySetting call.
        /// </summary>
        private class GPUDescription
        {
            public int memory_size;
            public string gpu_name = string.Empty;
            public string gpu_vendor = string.Empty;
            /// <summary>
            /// Off Android this default is never replaced, so CPUFrequency rules there always see
            /// 2144500.
            /// </summary>
            public int cpu_frequency = 2144500;
            public int cpu_cores = 1;
        }
        private static GPUDescription GetGPUDescription()
        {
            GPUDescription retVal = new GPUDescription();
            // Name and vendor are lowercased so keyword matching, which lowercases only the rule
            // side, ignores case.
            retVal.gpu_name = SystemInfo.graphicsDeviceName.ToLower();
            retVal.gpu_vendor = SystemInfo.graphicsDeviceVendor.ToLower();
            retVal.cpu_cores = SystemInfo.processorCount;
            // SystemInfo reports both sizes in megabytes, so memory rules compare against their
            // total.
            retVal.memory_size = SystemInfo.systemMemorySize + SystemInfo.graphicsMemorySize;

            // on iOS can't get the same info, so default to fake values.
            if (Application.platform == RuntimePlatform.Android)
            {
                // This sysfs file holds the maximum frequency of CPU 0 in kHz.
                string cpuinfo_max_freq_location = "/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq";// For Android 4.1 or higher 
                if (File.Exists(cpuinfo_max_freq_location))
                {
                    string data = File.ReadAllText(cpuinfo_max_freq_location);
                    // On failure TryParse sets cpu_frequency to 0, so "+" frequency rules then
                    // fail and "-" rules pass.
                    bool parsed = int.TryParse(data, out retVal.cpu_frequency);
                    if (!parsed)
                    {
                        Debug.LogError("Failed parse. Source string: " + data);
                    }
                }
                else
                {
                    retVal.cpu_frequency = 1000000;
                }

            }
            return retVal;
        }
    }
}
