/*
 * Reports the app's version string as Unity's Application.version gives it.
 */
using UnityEngine;

namespace sw
{
    public class Loader
    {
        public static string GetAppVersionName()
        {
            return Application.version;
        }
    }
}
