/*
 * Drives BaseHome, the object named BaseSDKRoot, from both sides. Game events sent through
 * EventDispatcher must reach the fake Android activity as calls with the expected arguments.
 * Replies sent to the root as Unity messages must update AppConfig, the login state and
 * PlayerPrefs, or raise game events. Each test builds the home with Home(), or with Home(true) for
 * the MK platform, then reads back calls with Sent, events with Listen and console text with Log.
 * Some replies are passed on only at the next frame, so those tests run PlayerLoop.RunFrame before
 * they assert.
 */
using System;
using System.Collections.Generic;
using LitJson;
using LuaFramework;
using mitevex.sdk;
using sw;
using UnityEngine;
using Xunit;

public class BaseHomeTests : GameTest
{
    /// <summary>
    /// These are the events BaseHome listens to; AssertListeners expects exactly count listeners on
    /// each of them: one after start, none with the SDK off or after Dispose.
    /// </summary>
    static readonly string[] SdkEvents =
    {
        "sdk.login", "sdk.logout", "sdk.exit", "sdk.pay", "sdk.ext.data", "sdk.new.ext.data", "sdk.mk.ext.data",
        "sdk.get.servers", "sdk.select.server", "sdk.send.bi.data", "sdk.invoke.special", "sdk.qqhulian.sender",
        "sdk.share.facebook", "sdk.facebook.share.link", "sdk.facebook.share.image", "sdk.facebook.share.video",
        "sdk.open.oppo.game.center", "sdk.request.is.open.by.oppo.center", "sdk.request.oppo.vip.level",
        "sdk.mk.call.ext.data", "sdk.call.ext.data", "sdk.call.ext.method", "SDK_EVENT_RETURN_YODA_LIVE_INFO",
        "SDK_EVENT_CLOSE_YODA_LIVE",
    };

    static void AssertListeners(int count)
    {
        foreach (string name in SdkEvents)
        {
            Assert.Equal(count, Registered(name));
        }
    }

    /// <summary>
    /// Parses the JSON text that the last call of method got as its argument at index.
    /// </summary>
    static JsonData SentJson(string method, int index)
    {
        return JsonMapper.ToObject((string)Sent(method)[index]);
    }

    /// <summary>
    /// A login reply whose data is an object. The tests expect channel QQ with channelUid 123 to
    /// become the player id "qq-123", and extendInfo.isLoginByQQ to raise is_login_by_qq.
    /// </summary>
    const string LoginOk = "{\"resultCode\":4,\"data\":{\"nickName\":\"Ann\",\"uid\":\"u1\",\"accessToken\":\"t\",\"channel\":\"QQ\",\"productId\":\"p\",\"channelUid\":\"123\",\"extendInfo\":{\"isLoginByQQ\":true}}}";

    [Fact]
    public void StartRegistersTheListenersAndInitsTheSdkAtTheNextFrame()
    {
        // Reading Instance creates the root, but the SDK's init call waits for the first frame.
        BaseHome home = BaseHome.Instance;
        Assert.Equal("BaseSDKRoot", home.gameObject.name);
        Assert.Null(Sent("init"));
        PlayerLoop.RunFrame(20);
        Assert.Equal(new object[] { "game_php_channel_id" }, Sent("GetMetaDataValue"));
        Assert.Equal(new object[] { "BaseSDKRoot", "initCallback", "loginCallback", "ZFCallback", "maintenaceCallback", "qqHuLianCallback" }, Sent("init"));
        AssertListeners(1);
    }

    [Fact]
    public void WithoutTheSdkNothingIsRegistered()
    {
        // This must be set before Home creates the instance, because registration happens at
        // start.
        AppConfig.useSDK = false;
        Home();
        Assert.Null(Sent("init"));
        AssertListeners(0);
    }

    [Fact]
    public void InitSuccessSetsTheChannelAndAnnouncesReady()
    {
        Home();
        List<object[]> ready = Listen("sdk.init.ready");
        // Here data is a JSON string nested in the reply, so it is escaped twice. The channel id
        // "1001" comes from the metadata answer set in GameTest, not from the reply.
        Message("initCallback", "{\"resultCode\":2,\"data\":\"{\\\"biChannel\\\":\\\"b\\\",\\\"channel\\\":\\\"QQ\\\"}\"}");
        Assert.Equal("QQ", AppConfig.channelName);
        Assert.Equal("1001", AppConfig.channelId);
        Assert.True(AppConfig.SDKInit);
        Assert.Equal(1001, ChannelConstant.appPtid);
        Assert.Equal(new object[] { true }, Assert.Single(ready));
    }

    [Fact]
    public void InitFailureAndTheQQAndMKBranches()
    {
        // A failed init still runs the channel and platform branches. With channelName QQHuLian,
        // the QQ aid answer is stored in PlayerPrefs. On MK, the game id is read and
        // GetMKSubGameId is asked.
        Home(true);
        AndroidJavaObject.SetAnswer("GetQQAid", "aid7");
        AndroidJavaObject.SetAnswer("GetMKGameId", "g1");
        List<object[]> ready = Listen("sdk.init.ready");
        AppConfig.channelName = "QQHuLian";
        Message("initCallback", "{\"resultCode\":1}");
        Assert.False(AppConfig.SDKInit);
        Assert.Equal(new object[] { false }, Assert.Single(ready));
        Assert.Equal("aid7", PlayerPrefs.GetString("QQAid"));
        Assert.Equal("g1", AppConfig.gameId);
        Assert.NotNull(Sent("GetMKSubGameId"));
    }

    [Fact]
    public void LoginAsksTheSdkAndLogsOutWhenLoggedIn()
    {
        Home();
        Dispatch("sdk.login", "1");
        Assert.Equal(new object[] { "1" }, Sent("login"));
        Assert.Null(Sent("logout"));
        // Once logged in, the same login event makes logout reach the activity, with "logout" as
        // its argument.
        BralezaHome.isLogin = true;
        Dispatch("sdk.login", "1");
        Assert.Equal(new object[] { "logout" }, Sent("logout"));
    }

    [Fact]
    public void LoginSuccessFillsTheLoginAndAsksForTheServers()
    {
        BaseHome home = Home();
        // Listeners are added before the reply, since the events are raised while it is handled.
        List<object[]> close = Listen("CS_SAY_LUA_CLOSE_UI"), request = Listen("server.request_url"), loading = Listen("uilayer.show.loading.info"), qq = Listen("is_login_by_qq");
        Message("loginCallback", LoginOk);
        Assert.True(BralezaHome.isLogin);
        Assert.Equal("u1", home.loginInfo.callbackData.uid);
        Assert.Equal("Ann", home.loginInfo.callbackData.nickName);
        // uid keeps the raw channelUid, while phpuid and PlayIDName hold the player id derived
        // from channel and channelUid.
        Assert.Equal("123", PlayerPrefs.GetString("uid"));
        Assert.Equal("qq-123", PlayerPrefs.GetString("phpuid"));
        Assert.Equal("qq-123", LoginMgr.Instance.PlayIDName);
        Assert.Equal(new object[] { "LoginUI" }, Assert.Single(close));
        Assert.Equal(new object[] { "qq-123" }, Assert.Single(request));
        Assert.Single(loading);
        Assert.Equal(new object[] { true }, Assert.Single(qq));
        Assert.True(home.isLoginByQQ);
    }

    [Fact]
    public void LoginResultCodes()
    {
        Home(true);
        List<object[]> qq = Listen("is_login_by_qq"), back = Listen("server.return2.login");
        Message("loginCallback", LoginOk);
        // On MK the same successful reply raises no is_login_by_qq event.
        Assert.Empty(qq);
        // Result code 3 is only logged with its detail and customParams, and the login state stays
        // as it was.
        Assert.Contains("detail:d customParams:c", Log(() => Message("loginCallback", "{\"resultCode\":3,\"data\":{\"detail\":\"d\",\"customParams\":\"c\"}}")));
        Assert.True(BralezaHome.isLogin);
        Assert.Empty(back);
        // Result code 5 clears isLogin and raises server.return2.login.
        Message("loginCallback", "{\"resultCode\":5}");
        Assert.False(BralezaHome.isLogin);
        Assert.Single(back);
    }

    [Fact]
    public void Logout()
    {
        Home();
        Dispatch("sdk.logout");
        Assert.Equal(new object[] { "logout" }, Sent("logout"));
    }

    [Fact]
    public void ExitAsksTheSdkThenQuitsOrShowsTheGamesDialog()
    {
        Home();
        Dispatch("sdk.exit");
        Assert.Equal(new object[] { "BaseSDKRoot", "exitCallback" }, Sent("exit"));
        // Exit reply 9 only shows the exit dialog. Reply 8 releases resources and quits, which the
        // stub records in Application.hasQuit.
        Message("exitCallback", "{\"resultCode\":9}");
        Assert.NotNull(Sent("ShowExit"));
        Assert.Null(Sent("releaseResource"));
        Message("exitCallback", "{\"resultCode\":8}");
        Assert.NotNull(Sent("releaseResource"));
        Assert.True(Application.hasQuit);
        List<object[]> alert = Listen("SHOW_GAME_EXIT_ALERT");
        Message("ShowGameExitDlgCallback");
        // The one recorded argument array is null: the alert event is raised with no arguments.
        Assert.Null(Assert.Single(alert));
    }

    [Fact]
    public void ExitOnMKGoesThroughMKHome()
    {
        Home(true);
        Dispatch("sdk.exit");
        // On MK, exit goes through doExit, which takes the dialog callback name as an extra
        // argument.
        Assert.Equal(new object[] { "BaseSDKRoot", "exitCallback", "ShowGameExitDlgCallback" }, Sent("doExit"));
        Assert.Null(Sent("exit"));
    }

    [Fact]
    public void PayAsksTheSdkAndLogsTheResult()
    {
        Home();
        Dispatch("sdk.pay", 6d, "a", "b", "c", "d");
        // The amount is dispatched as the double 6d and reaches ZF as the int 6.
        Assert.Equal(new object[] { 6, "a", "b", "c", "d" }, Sent("ZF"));
        Assert.Contains("pay success", Log(() => Message("ZFCallback", "{\"resultCode\":7}")));
        Assert.Contains("pay fail", Log(() => Message("ZFCallback", "{\"resultCode\":1}")));
    }

    [Fact]
    public void RoleDataReachesTheSdkAsJson()
    {
        Home();
        // After the action come key/value pairs. A "nil" value becomes a fixed text for PARTY_NAME
        // and an empty string for ZONE, and app_version comes from Application.version.
        Dispatch("sdk.ext.data", "1", "ROLE_ID", "9", "PARTY_NAME", "nil", "ZONE", "nil");
        JsonData json = SentJson("setExtData", 0);
        Assert.Equal("1", (string)json["ACTION"]);
        Assert.Equal("9", (string)json["ROLE_ID"]);
        Assert.Equal("无帮派", (string)json["PARTY_NAME"]);
        Assert.Equal("", (string)json["ZONE"]);
        Assert.Equal("1.0.0", (string)json["app_version"]);
        // Off MK, new.ext.data sends setExtData too, while mk.ext.data sends nothing.
        Dispatch("sdk.new.ext.data", "2", "ROLE_ID", "8");
        Assert.Equal("2", (string)SentJson("setExtData", 0)["ACTION"]);
        Dispatch("sdk.mk.ext.data", "3", "ROLE_ID", "7");
        Assert.Null(Sent("setMKExtData"));
        // A key with no value after it throws IndexOutOfRangeException instead of being skipped.
        Assert.Throws<IndexOutOfRangeException>(() => Dispatch("sdk.ext.data", "1", "ROLE_ID"));
    }

    [Fact]
    public void RoleDataOnMK()
    {
        Home(true);
        // On MK the roles swap: new.ext.data sends nothing, and mk.ext.data sends setMKExtData.
        // That JSON has the action under "metric", "nil" as an empty string and the version under
        // gameVersion.
        Dispatch("sdk.new.ext.data", "2", "ROLE_ID", "8");
        Assert.Null(Sent("setExtData"));
        Dispatch("sdk.mk.ext.data", "3", "PARTY_NAME", "nil");
        JsonData json = SentJson("setMKExtData", 0);
        Assert.Equal("3", (string)json["metric"]);
        Assert.Equal("", (string)json["PARTY_NAME"]);
        Assert.Equal("1.0.0", (string)json["gameVersion"]);
    }

    [Fact]
    public void ServerListRequestsAndReplies()
    {
        Home();
        Dispatch("sdk.get.servers");
        Assert.Equal(new object[] { "BaseSDKRoot", "getServersCallback", "1" }, Sent("getServers"));
        Dispatch("sdk.select.server");
        Assert.Equal(new object[] { "BaseSDKRoot", "selectServerCallback", "1" }, Sent("selectServer"));
        string server = "{\"serverId\":\"s1\",\"productId\":\"p\",\"serverName\":\"One\"}";
        // Result code 10 logs each server's fields, and 11 logs desc. For selecting, 12 logs
        // success and 13 logs desc.
        string log = Log(() => Message("getServersCallback", "{\"resultCode\":10,\"serverInfos\":{\"serverList\":[" + server + "],\"userServerList\":[]}}"));
        Assert.Contains("serverId:s1 productId:p serverName:One", log);
        Assert.Contains("desc:down", Log(() => Message("getServersCallback", "{\"resultCode\":11,\"desc\":\"down\"}")));
        Assert.Contains("onSelectServer_Success", Log(() => Message("selectServerCallback", "{\"resultCode\":12}")));
        Assert.Contains("desc:full", Log(() => Message("selectServerCallback", "{\"resultCode\":13,\"desc\":\"full\"}")));
    }

    [Fact]
    public void BIDataReachesTheSdk()
    {
        Home();
        // The BI event name is followed by key/value pairs. The first three arguments are the
        // root, the callback name and the event name. The fourth is JSON, with "nil" turned into
        // "" and an app_res_version entry added.
        Dispatch("sdk.send.bi.data", "login", "k", "nil");
        object[] sent = Sent("sendBIData");
        Assert.Equal(new object[] { "BaseSDKRoot", "sendBIDataCallback", "login" }, sent[..3]);
        JsonData json = JsonMapper.ToObject((string)sent[3]);
        Assert.Equal("", (string)json["k"]);
        Assert.Equal("app_res_version", (string)json["app_res_version"]);
    }

    [Fact]
    public void SpecialFunctionIsInvokedOnlyWhenItsCodeIsSet()
    {
        Home();
        // The special function is invoked only when the code for key "1" is not empty.
        AndroidJavaObject.SetAnswer("getSpecialFunctionCodes", "{\"1\":\"\"}");
        Dispatch("sdk.invoke.special");
        Assert.Null(Sent("invokeSpecialFunction"));
        AndroidJavaObject.SetAnswer("getSpecialFunctionCodes", "{\"1\":\"f\"}");
        Dispatch("sdk.invoke.special");
        Assert.Equal(new object[] { "BaseSDKRoot", "1", "[\"param1\",\"param2\"]", "[\"invokeSpecialFunction1\",\"invokeSpecialFunction2\"]" }, Sent("invokeSpecialFunction"));
    }

    [Fact]
    public void QQHuLianPadsToSixAndItsReplyArrivesOnTheMainThread()
    {
        Home();
        Dispatch("sdk.qqhulian.sender", "a", 2d);
        // The count 2d reaches the activity as "2", and the arguments are padded with empty
        // strings to six.
        Assert.Equal(new object[] { "a", "2", "", "", "", "" }, Sent("qqHuLian"));
        List<object[]> got = Listen("sdk.qqhulian.callback.listener");
        // The replies are queued, so nothing arrives before the next frame.
        Message("qqHuLianCallback", "a|b|c|d");
        Message("qqHuLianCallback", "x|y");
        Assert.Empty(got);
        PlayerLoop.RunFrame(20);
        // Each reply is split on '|': the first two fields as strings, the rest as an array. For
        // "x|y" there is no rest, and the array holds one space.
        Assert.Equal(new object[] { "a", "b", new[] { "c", "d" } }, got[0]);
        Assert.Equal(new object[] { "x", "y", new[] { " " } }, got[1]);
        // A single field throws at once, when the message is handled, not at the next frame.
        Assert.Throws<IndexOutOfRangeException>(() => Message("qqHuLianCallback", "x"));
    }

    [Fact]
    public void FacebookShareAndItsReply()
    {
        Home();
        Dispatch("sdk.share.facebook");
        Assert.Equal(new object[] { "BaseSDKRoot" }, Sent("FaceBookShare"));
        List<object[]> got = Listen("sdk.share.facebook.callback");
        Message("FaceBookCB", "true|done");
        Message("FaceBookCB", "false");
        // "true|done" gives true and "done", while "false" alone gives false and an empty text.
        Assert.Equal(new object[] { true, "done" }, got[0]);
        Assert.Equal(new object[] { false, "" }, got[1]);
    }

    [Fact]
    public void FacebookShareOnMKGoesThroughTheExtensionCall()
    {
        Home(true);
        Dispatch("sdk.share.facebook");
        Assert.Null(Sent("FaceBookShare"));
        // On MK the share goes through CallExtData as share2Facebook, padded to six arguments.
        Assert.Equal(new object[] { "share2Facebook", "", "", "", "", "" }, Sent("CallExtData"));
    }

    [Fact]
    public void FacebookLinkImageAndVideoShares()
    {
        Home();
        foreach (string kind in new[] { "Link", "Image", "Video" })
        {
            List<object[]> got = Listen("sdk.share.facebook." + kind.ToLower() + ".callback");
            // With no URL the share is only logged and nothing is sent. With "u" it calls
            // FacebookShare<kind> with the URL and the reply's method name.
            Assert.Contains("check onFacebookShare" + kind + " arg", Log(() => Dispatch("sdk.facebook.share." + kind.ToLower())));
            Dispatch("sdk.facebook.share." + kind.ToLower(), "u");
            Assert.Equal(new object[] { "u", "FbShare" + kind + "Callback" }, Sent("FacebookShare" + kind));
            Message("FbShare" + kind + "Callback", "result");
            Message("FbShare" + kind + "Callback", "error");
            // The reply "result" counts as success, and any other text, here "error", counts as
            // failure.
            Assert.Equal(new object[] { true, "result" }, got[0]);
            Assert.Equal(new object[] { false, "error" }, got[1]);
        }
    }

    [Fact]
    public void OppoGameCenter()
    {
        Home();
        AndroidJavaObject.SetAnswer("CheckIsOpenFromOppo", true);
        AndroidJavaObject.SetAnswer("GetOppoVipLevelRequest", "v3");
        List<object[]> opened = Listen("sdk.return.is.open.by.oppo.center"), level = Listen("sdk.return.oppo.vip.level");
        Dispatch("sdk.open.oppo.game.center");
        Assert.NotNull(Sent("OpenOppoCenter"));
        // The login reply supplies channelUid 123, which the VIP level request sends. So it must
        // come before that request.
        Message("loginCallback", LoginOk);
        Dispatch("sdk.request.is.open.by.oppo.center");
        Dispatch("sdk.request.oppo.vip.level");
        Assert.Equal(new object[] { "123" }, Sent("GetOppoVipLevelRequest"));
        // Both answers are raised only at the next frame.
        PlayerLoop.RunFrame(20);
        Assert.Equal(new object[] { true }, Assert.Single(opened));
        Assert.Equal(new object[] { "v3" }, Assert.Single(level));
    }

    [Fact]
    public void ExtensionCallsOnMK()
    {
        Home(true);
        Dispatch("sdk.mk.call.ext.data", "m", 1d);
        // The number 1d reaches the activity as "1", padded to six arguments.
        Assert.Equal(new object[] { "m", "1", "", "", "", "" }, Sent("CallExtData"));
        Dispatch("sdk.call.ext.data", "n", "a", "b", "c", "d", "e");
        Assert.Equal(new object[] { "n", "a", "b", "c", "d", "e" }, Sent("CallExtData"));
        // Seven arguments throw ArgumentOutOfRangeException, since CallExtData takes six.
        Assert.Throws<ArgumentOutOfRangeException>(() => Dispatch("sdk.call.ext.data", "n", 1, 2, 3, 4, 5, 6));
        Dispatch("sdk.call.ext.method", "m", "a", true);
        // call.ext.method sends all its arguments as one JSON array.
        Assert.Equal(new object[] { "[\"m\",\"a\",true]" }, Sent("CallExtMethodJson"));
    }

    [Fact]
    public void ExtensionCallsOffMK()
    {
        Home();
        // Off MK these two send nothing, but call.ext.data below still pads and sends.
        Dispatch("sdk.mk.call.ext.data", "m");
        Dispatch("sdk.call.ext.method", "m");
        Assert.Null(Sent("CallExtData"));
        Assert.Null(Sent("CallExtMethodJson"));
        Dispatch("sdk.call.ext.data", "m");
        Assert.Equal(new object[] { "m", "", "", "", "", "" }, Sent("CallExtData"));
    }

    [Fact]
    public void YodaLiveWindow()
    {
        Home();
        // Closing before any live info sends nothing.
        Dispatch("SDK_EVENT_CLOSE_YODA_LIVE");
        Assert.Null(Sent("YodaWndClose"));
        Dispatch("SDK_EVENT_RETURN_YODA_LIVE_INFO", 720.9, 1280d, "url", "client", "room");
        Dispatch("SDK_EVENT_RETURN_YODA_LIVE_INFO", 720.9, 1280d, "url", "client", "room");
        // Two identical infos prepare the window only once.
        Assert.Single(AndroidJavaObject.calls, call => call.Key == "YodaPrepare");
        // The width 720.9 is sent truncated to "720", and the order is callback, room, client,
        // URL, width.
        Assert.Equal(new object[] { "YodaLiveCallback", "room", "client", "url", "720" }, Sent("YodaStart"));
        List<object[]> window = Listen("audio.yoda.window");
        Message("YodaLiveCallback", "YodaWndCreate");
        Message("YodaLiveCallback", "YodaWndClose");
        Message("YodaLiveCallback", "other");
        // YodaWndCreate gives true and YodaWndClose gives false; any other reply raises nothing.
        Assert.Equal(new[] { new object[] { true }, new object[] { false } }, window);
        // Once the window has been started, closing reaches the activity.
        Dispatch("SDK_EVENT_CLOSE_YODA_LIVE");
        Assert.NotNull(Sent("YodaWndClose"));
    }

    [Fact]
    public void LowMemoryFreesAtMostOncePer5Seconds()
    {
        Home();
        // The first low-memory message frees at once. At 4900 ms of game time it is still blocked,
        // and at 5000 ms it frees again.
        Assert.Contains("checkGC", Log(() => Message("lowMemoryCallback")));
        Wait(4900);
        Assert.DoesNotContain("checkGC", Log(() => Message("lowMemoryCallback")));
        Wait(100);
        Assert.Contains("checkGC", Log(() => Message("lowMemoryCallback")));
    }

    [Fact]
    public void UserInfoRequestCallsLua()
    {
        Home();
        // The LuaManager must exist before the message; the Lua call made is checked as the last
        // recorded one.
        new GameObject("LuaManager").AddComponent<LuaManager>();
        Message("requestUserInfo");
        Assert.Equal("DataUserCmdProcessor.requestUserInfo(6)", LuaManager.calls[^1]);
    }

    [Fact]
    public void PermissionAndPlatformComeFromTheActivity()
    {
        BaseHome home = Home(true);
        // This answer for the argument "p" wins over the general GetPermission answer true from
        // GameTest, so "q" still gets true.
        AndroidJavaObject.SetAnswer("GetPermission:p", false);
        Assert.False(home.GetPermission("p"));
        Assert.True(home.GetPermission("q"));
        Assert.True(home.isMK);
    }

    [Fact]
    public void DisposeRemovesEveryListener()
    {
        BaseHome home = Home();
        // Dispose removes every listener, so later events send nothing, but Instance keeps the
        // same object.
        BaseHome.Dispose();
        AssertListeners(0);
        Dispatch("sdk.login", "1");
        Assert.Null(Sent("login"));
        Assert.Same(home, BaseHome.Instance);
    }

    [Fact]
    public void SDKFactoryHandsOutTheSdksInstance()
    {
        Assert.Same(BralezaHome.instance, SDKFactory.getInterface);
    }

    [Fact]
    public void MessagesThatOnlyLog()
    {
        Home();
        // These messages only log and send nothing.
        Assert.Contains("maintenace callback", Log(() => Message("maintenaceCallback", "m")));
        Assert.Contains("sendBIDataCallback message=ok", Log(() => Message("sendBIDataCallback", "ok")));
        Assert.Contains("invokeSpecialFunction1 jsonResult=r1", Log(() => Message("invokeSpecialFunction1", "r1")));
        Assert.Contains("invokeSpecialFunction2 jsonResult=r2", Log(() => Message("invokeSpecialFunction2", "r2")));
    }
}
