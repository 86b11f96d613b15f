using UnityEngine;

namespace sw.util
{
    public class FileUtilNew
    {
        /// <summary>
        /// The game's local data folder.
        /// </summary>
        public static string GetLocalPath()
        {
            return Application.persistentDataPath;
        }
    }
}
