/*
 * Static channel SDK settings and game ids, empty or false until other code assigns them.
 */
namespace sw
{
    public class AppConfig
    {
        public static bool useSDK = false;
        public static string channelName = string.Empty;
        public static string channelId = string.Empty;
        public static bool SDKInit = false;
        public static string gameId = string.Empty;
        public static string subGameId = string.Empty;
    }
}
