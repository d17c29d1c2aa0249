/*
 * Resolves the platform names used for asset bundles. GetPlatformByBuildTarget turns a numeric
 * build target into a RuntimePlatform, logging and falling back to OSXEditor for unknown numbers.
 * GetBundlePlatform builds a bundle folder string from the platform name, a texture compression
 * label chosen by GPU vendor, and the caller's assetPath suffix, and also stores it in
 * SavedBundleType as shared static state. Vendors are matched by indexing _graphicsDeviceVendors
 * with an eGraphicsDeviceVendors value cast to int, so the enum and the array must stay in the
 * same order.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public class Platforms
{
    public enum eGraphicsDeviceVendors
    {
        Qualcomm, ARM, NVIDIA, ImgTech, Hisilicon, Vivante, Intel
    }

    /// <summary>
    /// Substrings searched for in SystemInfo.graphicsDeviceVendor; position i must hold the name
    /// for enum value i, so index 3 is the ImgTech entry.
    /// </summary>
    public static string[] _graphicsDeviceVendors = { "Qualcomm", "ARM", "NVIDIA", "Imagination Technologies", "Hisilicon Technologies", "Vivante", "Intel" };

    public enum AssetBundleType
    {
        None = 0,
        AssetBundleWithPVRTC = 1,
        AssetBundleWithDXT = 2,
        AssetBundleWithDXTCrunched = 3,
        AssetBundleWithATC = 4,
        AssetBundleWithASTC4x4 = 5,
        AssetBundleWithASTC5x5 = 6,
        AssetBundleWithASTC6x6 = 7,
        AssetBundleWithASTC8x8 = 8,
        AssetBundleWithASTC10x10 = 9,
        AssetBundleWithASTC12x12 = 10,
    }

    /// <summary>
    /// Labels appended to bundle folder names; GetBundlePlatform reads only the ATC, ASTC6x6, DXT
    /// and PVRTC entries.
    /// </summary>
    public static Dictionary<AssetBundleType, string> AssetBundlesDescriptions = new Dictionary<AssetBundleType, string>{ 
        { AssetBundleType.AssetBundleWithPVRTC, "PVRTC" },
        { AssetBundleType.AssetBundleWithDXT, "DXT" },
        { AssetBundleType.AssetBundleWithDXTCrunched, "DXTCrunched" },
        { AssetBundleType.AssetBundleWithATC, "ATC" },
        { AssetBundleType.AssetBundleWithASTC4x4, "ASTC4x4" },
        { AssetBundleType.AssetBundleWithASTC6x6, "ASTC6x6" },
        { AssetBundleType.AssetBundleWithASTC8x8, "ASTC8x8" },
        { AssetBundleType.AssetBundleWithASTC10x10, "ASTC10x10" },
        { AssetBundleType.AssetBundleWithASTC12x12, "ASTC12x12" }};

    /// <summary>
    /// Holds the last string returned by GetBundlePlatform and stays empty until that method first
    /// runs.
    /// </summary>
    public static String SavedBundleType = string.Empty;

    //Gets the runtime platform from build target enum.
    public static RuntimePlatform GetPlatformByBuildTarget(int buildTarget)
    {       
        if (buildTarget == 2) // StandaloneOSXUniversal
        {
            return RuntimePlatform.OSXEditor;
        }
        else if(9 == buildTarget) // iOS
        {
            return RuntimePlatform.IPhonePlayer;
        }
        else if(5 == buildTarget) // StandaloneWindows
        {
            return RuntimePlatform.WindowsEditor;
        }
        else if(13 == buildTarget) // Android
        {
            return RuntimePlatform.Android;
        }
        else 
        {
            // Unknown numbers are logged as errors rather than thrown, so callers always get a
            // value back.
            Debug.LogError("Unknown build target enum type: " + buildTarget);
            return RuntimePlatform.OSXEditor; //Default to the OSX editor if something goes wrong
        }
    }

    public static string GetBundlePlatform(string assetPath = null)
    {        
        if (Application.platform == RuntimePlatform.Android)
        {
            // On Android this is "Android", so every result from this branch starts with that
            // prefix.
            string buildType = Application.platform.ToString();
            // ASTC6x6 is the label used when none of the vendor checks below matches.
            string AssetBundleWithGPUType = AssetBundlesDescriptions[AssetBundleType.AssetBundleWithASTC6x6];

            LoggingManager.Log("Graphics device vendor " + SystemInfo.graphicsDeviceVendor);
            LoggingManager.Log("Graphics device name " + SystemInfo.graphicsDeviceName);
            LoggingManager.Log("Graphics deviceID " + SystemInfo.graphicsDeviceID);

            // The checks run in order and the first vendor substring found wins; Contains is
            // case-sensitive, so a vendor string spelled in a different case matches nothing and
            // keeps ASTC6x6.
            if (SystemInfo.graphicsDeviceVendor.ToString().Contains(_graphicsDeviceVendors[(int)eGraphicsDeviceVendors.Qualcomm]))
            {
                AssetBundleWithGPUType = AssetBundlesDescriptions[AssetBundleType.AssetBundleWithATC];
            }
            else if (SystemInfo.graphicsDeviceVendor.ToString().Contains(_graphicsDeviceVendors[(int)eGraphicsDeviceVendors.ARM]))
            {
                AssetBundleWithGPUType = AssetBundlesDescriptions[AssetBundleType.AssetBundleWithASTC6x6];
            }
            else if (SystemInfo.graphicsDeviceVendor.ToString().Contains(_graphicsDeviceVendors[(int)eGraphicsDeviceVendors.NVIDIA]))
            {
                //Haxor if Asset type isn't gui, use the DXT type
                if (assetPath == "Full")
                    AssetBundleWithGPUType = AssetBundlesDescriptions[AssetBundleType.AssetBundleWithASTC6x6];
                else
                    AssetBundleWithGPUType = AssetBundlesDescriptions[AssetBundleType.AssetBundleWithDXT];
            }
            else if (SystemInfo.graphicsDeviceVendor.ToString().Contains(_graphicsDeviceVendors[(int)eGraphicsDeviceVendors.ImgTech]))
            {
                // Only the exact assetPath "Full" takes ASTC6x6 here; any other value, null
                // included, takes PVRTC.
                if (assetPath == "Full")
                    AssetBundleWithGPUType = AssetBundlesDescriptions[AssetBundleType.AssetBundleWithASTC6x6];
                else
                    AssetBundleWithGPUType = AssetBundlesDescriptions[AssetBundleType.AssetBundleWithPVRTC];
            }
            else if (SystemInfo.graphicsDeviceVendor.ToString().Contains(_graphicsDeviceVendors[(int)eGraphicsDeviceVendors.Hisilicon]))
            {
                AssetBundleWithGPUType = AssetBundlesDescriptions[AssetBundleType.AssetBundleWithASTC6x6];
            }
            else if (SystemInfo.graphicsDeviceVendor.ToString().Contains(_graphicsDeviceVendors[(int)eGraphicsDeviceVendors.Vivante]))
            {
                if (assetPath == "Full")
                    AssetBundleWithGPUType = AssetBundlesDescriptions[AssetBundleType.AssetBundleWithASTC6x6];
                else
                    AssetBundleWithGPUType = AssetBundlesDescriptions[AssetBundleType.AssetBundleWithDXT];
            }
            else if (SystemInfo.graphicsDeviceVendor.ToString().Contains(_graphicsDeviceVendors[(int)eGraphicsDeviceVendors.Intel]))
            {
                if (assetPath == "Full")
                    AssetBundleWithGPUType = AssetBundlesDescriptions[AssetBundleType.AssetBundleWithASTC6x6];
                else
                    AssetBundleWithGPUType = AssetBundlesDescriptions[AssetBundleType.AssetBundleWithDXT];
            }

            // Concatenation treats a null assetPath as empty; for example, a Qualcomm device with
            // assetPath "UI" gives "Android" + "ATC" + "UI" = "AndroidATCUI", and an ARM device
            // with no assetPath gives "AndroidASTC6x6".
            SavedBundleType = buildType + AssetBundleWithGPUType + assetPath;
            return SavedBundleType;
        }
        else
        {
            // Every non-Android platform, editors included, gets the fixed "AndroidATC" prefix
            // plus assetPath, for example "AndroidATCFull".
            SavedBundleType = "AndroidATC" + assetPath;
            return SavedBundleType;
        }
    }
}
