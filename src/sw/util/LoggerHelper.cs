/*
 * Passes log messages straight to Unity's Debug log; the Warning overload with isShow logs exactly
 * as the one-argument Warning does.
 */
namespace sw.util
{
    public class LoggerHelper
    {
        public static void Debug(string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void Warning(string message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        public static void Warning(string message, bool isShow)
        {
            UnityEngine.Debug.LogWarning(message);
        }
    }
}
