using System;
using UnityEngine;
using sw.util;

namespace sw.res
{
    public class AssetsWeakMgr
    {
        public static AssetsWeakMgr Instance { get; } = new AssetsWeakMgr();

        /// <summary>
        /// Frees what the game no longer holds.
        /// </summary>
        public void checkGC()
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
            LoggerHelper.Debug("AssetsWeakMgr.checkGC");
        }
    }
}
