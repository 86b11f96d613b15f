/*
 * Value types holding a channel login reply and its zone; being structs, they are copied on
 * assignment, so changing a copy leaves the original unchanged.
 */
using LitJson;

namespace sw
{
    public struct LoginCallbackData
    {
        public string nickName;
        public string uid;
        public string accessToken;
        public string channelId;
        public string channel;
        public string productId;
        public string channelUid;
        public JsonData extendInfo;
    }

    public struct LoginInfo
    {
        public LoginCallbackData callbackData;
        public string zoneName;
    }
}
