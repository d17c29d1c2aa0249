/*
 * Exposes a static Log method that takes a string and does nothing with it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Xenon
{
    public static class XenonDebug
    {
        public static void Log(string str)
        {
        }
    }
}
