/*
 * Bridges game-side EventDispatcher events to an Android SDK layer reached through BralezaHome and
 * MKHome, and receives that layer's replies on callback methods of this component. Calls that
 * expect a reply pass this GameObject's name and a callback method name as strings. The named
 * method then receives a JSON or '|'-delimited result, updates AppConfig, ChannelConstant,
 * loginInfo or PlayerPrefs, and dispatches follow-up events. Start must run first: it reads the
 * channel ID, registers every listener and begins SDK init, and initCallback later consumes that
 * channel ID. Shared state is the cached Java activity handle, the cached isMK flag, the last
 * login data and the listener IDs used for unregistering.
 */
using UnityEngine;
using System.Collections.Generic;
using LuaFramework;
using sw.util;
using sw.res;
using sw;
using LitJson;

/// <summary>
/// Singleton component reached through Instance. The SDK layer calls back by method name, so its
/// callback methods must keep the names passed in the init, exit, share and query calls below.
/// </summary>
public class BaseHome : MonoBehaviour
{
    /// <summary>
    /// Handles to UnityPlayer and its currentActivity. They are set in Start, or lazily in GetIsMK
    /// when Start has not set them.
    /// </summary>
    private AndroidJavaClass jc = null;
    private AndroidJavaObject jo = null;
    public LoginInfo loginInfo;
    /// <summary>
    /// Cache for the "sdk_platform" metadata check. Once checkedIsMK is true, _isMK is never
    /// re-read from Java.
    /// </summary>
    private bool checkedIsMK = false;
    private bool _isMK = false;
    /// <summary>
    /// Set by YodaPrepare so the prepare call goes to Java at most once, and so YodaLiveClose only
    /// acts after a prepare.
    /// </summary>
    private bool yodaPrepared = false;
    /// <summary>
    /// Written only by DecodeExtendInfo, which resets it to false on each non-MK login before
    /// reading the login's extend info.
    /// </summary>
    private bool _isLoginByQQ = false;
    private static BaseHome _instance = null;

    /// <summary>
    /// Value of the "game_php_channel_id" manifest metadata, read in Start. It stays empty when
    /// useSDK is false.
    /// </summary>
    private string channelID = string.Empty;

    public const string ACTION_ENTER_SERVER = "1";
    public const string ACTION_LEVEL_UP = "2";
    public const string ACTION_CREATE_ROLE = "3";

    #region 事件监听ID
    /// <summary>
    /// Each ID holds the value returned by AddEventListener, or -1 when no listener is registered.
    /// RemoveEventListener only unregisters IDs that are &gt;= 0.
    /// </summary>
    private double loginListenId = -1;
    private double logoutListenId = -1;
    private double exitListenId = -1;
    private double zfListenId = -1;
    private double extDataListenId = -1;
    private double newExtDataListenId = -1;
    private double mkExtDataListenId = -1;
    private double getServersListenId = -1;
    private double selectServerListenId = -1;
    private double sendBIDataListenId = -1;
    private double invokeSpecialFunctionListenId = -1;
    private double qqHuLianListenId = -1;
    private double facebookListenId = -1;
    private double fbShareLinkListenId = -1;
    private double fbShareImageListenId = -1;
    private double fbShareVideoListenId = -1;
    private double oppoOpenCenterListenId = -1;
    private double oppoCheckOpenListenId = -1;
    private double oppoVipLevelListenId = -1;
    private double mkCallExtDataListenId = -1;
    private double callExtDataListenId = -1;
    private double callExtMethodListenId = -1;
    private double yodaLiveDataListenId = -1;
    private double YodaLiveCloseListenId = -1;
    #endregion

    /// <summary>
    /// Holds the data from the last successful login callback. GetOppoVipLevelRequest later reads
    /// its channelUid.
    /// </summary>
    private LoginCallbackData loginCallbackData;

    /// <summary>
    /// Records the last payment step as a prefixed string. onZF writes "onPay:::" plus the third
    /// argument, and ZFCallback overwrites it with the result text.
    /// </summary>
    private string zfStr = "payStr";

    /// <summary>
    /// Lazy flag for the MK platform. The first read calls GetIsMK, which may create the Java
    /// handles, and later reads return the cached value.
    /// </summary>
    public bool isMK
    {
        get
        {
            if (!checkedIsMK)
            {
                _isMK = GetIsMK();
                checkedIsMK = true;
            }
            return _isMK;
        }
    }

    public bool isLoginByQQ
    {
        get
        {
            return _isLoginByQQ;
        }
    }

    /// <summary>
    /// Finds or creates the "BaseSDKRoot" object and returns its BaseHome component, adding one if
    /// absent. DontDestroyOnLoad is applied only when this getter creates the object itself.
    /// </summary>
    public static BaseHome Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = GameObject.Find("BaseSDKRoot");
                if (go == null)
                {
                    go = new GameObject("BaseSDKRoot");
                    DontDestroyOnLoad(go);
                }
                _instance = go.GetComponent<BaseHome>();
                if (_instance == null)
                {
                    _instance = go.AddComponent<BaseHome>();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// When AppConfig.useSDK is false this returns before any Java access, so no listeners are
    /// registered and no init happens. Listeners are registered before InitHome so handlers exist
    /// once SDK init completes.
    /// </summary>
    void Start()
    {
        if(!sw.AppConfig.useSDK)
        {
            return;
        }
        jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        // Read once here and used later by initCallback and loginCallback as the channel ID and as
        // the number parsed into ChannelConstant.appPtid.
        channelID = jo.Call<string>("GetMetaDataValue", "game_php_channel_id");
        InitEvent();
        InitHome();
    }

    void Update()
    {

    }

    /// <summary>
    /// Maps each "sdk.*" or Yoda event name to its handler and stores the returned ID. It calls
    /// RemoveEventListener first, so calling InitEvent again replaces the registrations instead of
    /// adding a second handler per event.
    /// </summary>
    public void InitEvent()
    {
        RemoveEventListener();
        loginListenId = EventDispatcher.AddEventListener("sdk.login", onLogin);
        logoutListenId = EventDispatcher.AddEventListener("sdk.logout", onLogout);
        exitListenId = EventDispatcher.AddEventListener("sdk.exit", onExit);
        zfListenId = EventDispatcher.AddEventListener("sdk.pay", onZF);
        extDataListenId = EventDispatcher.AddEventListener("sdk.ext.data", onExtData);
        newExtDataListenId = EventDispatcher.AddEventListener("sdk.new.ext.data", onNewExtData);
        mkExtDataListenId = EventDispatcher.AddEventListener("sdk.mk.ext.data", onMKExtData);
        getServersListenId = EventDispatcher.AddEventListener("sdk.get.servers", onGetServers);
        selectServerListenId = EventDispatcher.AddEventListener("sdk.select.server", onSelectServer);
        sendBIDataListenId = EventDispatcher.AddEventListener("sdk.send.bi.data", onSendBIData);
        invokeSpecialFunctionListenId = EventDispatcher.AddEventListener("sdk.invoke.special", onInvokeSpecialFunction);
        qqHuLianListenId = EventDispatcher.AddEventListener("sdk.qqhulian.sender", onQQHuLian);
        facebookListenId = EventDispatcher.AddEventListener("sdk.share.facebook", onFacebook);
        fbShareLinkListenId = EventDispatcher.AddEventListener("sdk.facebook.share.link", onFacebookShareLink);
        fbShareImageListenId = EventDispatcher.AddEventListener("sdk.facebook.share.image", onFacebookShareImage);
        fbShareVideoListenId = EventDispatcher.AddEventListener("sdk.facebook.share.video", onFacebookShareVideo);
        oppoOpenCenterListenId = EventDispatcher.AddEventListener("sdk.open.oppo.game.center", OpenOppoCenter);
        oppoCheckOpenListenId = EventDispatcher.AddEventListener("sdk.request.is.open.by.oppo.center", CheckIsOpenFromOppo);
        oppoVipLevelListenId = EventDispatcher.AddEventListener("sdk.request.oppo.vip.level", GetOppoVipLevelRequest);
        mkCallExtDataListenId = EventDispatcher.AddEventListener("sdk.mk.call.ext.data", MKCallExtData);
        callExtDataListenId = EventDispatcher.AddEventListener("sdk.call.ext.data", CallExtData);
        callExtMethodListenId = EventDispatcher.AddEventListener("sdk.call.ext.method", CallExtMethod);
        yodaLiveDataListenId = EventDispatcher.AddEventListener("SDK_EVENT_RETURN_YODA_LIVE_INFO", YodaLiveData);
        YodaLiveCloseListenId = EventDispatcher.AddEventListener("SDK_EVENT_CLOSE_YODA_LIVE", YodaLiveClose);
    }

    /// <summary>
    /// Unregisters each listener whose ID is &gt;= 0 and resets most IDs to -1. Dispose also calls
    /// this.
    /// </summary>
    private void RemoveEventListener()
    {
        if (loginListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.login", loginListenId);
            loginListenId = -1;
        }

        if (logoutListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.logout", logoutListenId);
            logoutListenId = -1;
        }

        if (exitListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.exit", exitListenId);
            exitListenId = -1;
        }

        if (zfListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.pay", zfListenId);
            zfListenId = -1;
        }

        if (extDataListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.ext.data", extDataListenId);
            extDataListenId = -1;
        }

        if (newExtDataListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.new.ext.data", newExtDataListenId);
            newExtDataListenId = -1;
        }

        if (mkExtDataListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.mk.ext.data", mkExtDataListenId);
            mkExtDataListenId = -1;
        }

        if (getServersListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.get.servers", getServersListenId);
            getServersListenId = -1;
        }

        if (selectServerListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.select.server", selectServerListenId);
            selectServerListenId = -1;
        }

        if (sendBIDataListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.send.bi.data", sendBIDataListenId);
            sendBIDataListenId = -1;
        }

        if (invokeSpecialFunctionListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.invoke.special", invokeSpecialFunctionListenId);
            invokeSpecialFunctionListenId = -1;
        }

        if (qqHuLianListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.qqhulian.sender", qqHuLianListenId);
            qqHuLianListenId = -1;
        }

        if (facebookListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.share.facebook", facebookListenId);
            facebookListenId = -1;
        }

        if (fbShareLinkListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.facebook.share.link", fbShareLinkListenId);
            fbShareLinkListenId = -1;
        }

        if (fbShareImageListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.facebook.share.image", fbShareImageListenId);
            fbShareImageListenId = -1;
        }

        if (fbShareVideoListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.facebook.share.video", fbShareVideoListenId);
            fbShareVideoListenId = -1;
        }

        if (oppoOpenCenterListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.open.oppo.game.center", oppoOpenCenterListenId);
            oppoOpenCenterListenId = -1;
        }

        if (oppoCheckOpenListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.request.is.open.by.oppo.center", oppoCheckOpenListenId);
            oppoCheckOpenListenId = -1;
        }

        if (oppoVipLevelListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.request.oppo.vip.level", oppoVipLevelListenId);
            oppoVipLevelListenId = -1;
        }


        if (mkCallExtDataListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.mk.call.ext.data", mkCallExtDataListenId);
            mkCallExtDataListenId = -1;
        }

        if (yodaLiveDataListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("SDK_EVENT_RETURN_YODA_LIVE_INFO", yodaLiveDataListenId);
        }

        if (YodaLiveCloseListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("SDK_EVENT_CLOSE_YODA_LIVE", YodaLiveCloseListenId);
        }

        if (callExtDataListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.call.ext.data", callExtDataListenId);
            callExtDataListenId = -1;
        }

        if (callExtMethodListenId >= 0)
        {
            EventDispatcher.RemoveEventListener("sdk.call.ext.method", callExtMethodListenId);
            callExtMethodListenId = -1;
        }
    }

    private void ClearAllGroupList()
    {

    }

    /// <summary>
    /// Passes this GameObject's name and the names of five callback methods. The SDK later calls
    /// initCallback, loginCallback, ZFCallback, maintenaceCallback and qqHuLianCallback by those
    /// names, so renaming any of them breaks the reply path.
    /// </summary>
    public void InitHome()
    {
        LoggerHelper.Debug("InitSDK AppConfig.useSDK:" + AppConfig.useSDK);
        if (AppConfig.useSDK)
        {
            BralezaHome.instance.init(this.gameObject.name, "initCallback", "loginCallback", "ZFCallback", "maintenaceCallback", "qqHuLianCallback");
        }
    }

    /// <summary>
    /// Dispatches the same "sdk.init.ready" success event that initCallback sends after a
    /// successful init.
    /// </summary>
    private void DelaySendInit()
    {
        EventDispatcher.DispatchEvent("sdk.init.ready", true);
    }

    /// <summary>
    /// A login event while BralezaHome.isLogin is true logs out instead of logging in. Otherwise
    /// args[0] is the server flag and must be present.
    /// </summary>
    public void onLogin(params object[] args)
    {
        if (BralezaHome.isLogin)
        {
            onLogout();
        }
        else
        {
            string serverFlag = args[0].ToString();
            BralezaHome.instance.login(serverFlag);
        }
    }

    public void onLogout(params object[] args)
    {
        BralezaHome.instance.logout("logout");
    }

    public void onExit(params object[] args)
    {
        if (isMK)
        {
            MKHome.instance.Exit(this.gameObject.name, "exitCallback", "ShowGameExitDlgCallback");
        }
        else
        {
            BralezaHome.instance.exit(this.gameObject.name, "exitCallback");
        }
    }

    /// <summary>
    /// Expects five arguments, and args[0] must be a boxed double because it is unboxed as double
    /// before truncating to int. For example, 6.0 becomes 6 and 6.9 also becomes 6. A boxed int
    /// here would throw InvalidCastException.
    /// </summary>
    public void onZF(params object[] args)
    {
        zfStr = "onPay:::" + args[2].ToString();
        BralezaHome.instance.ZF((int)((double)args[0]), args[1].ToString(), args[2].ToString(), args[3].ToString(), args[4].ToString());
    }

    /// <summary>
    /// Builds a flat string map and sends it as JSON. args[0] becomes "ACTION", and the remaining
    /// args must come in key/value pairs, since an odd tail makes args[++i] run past the end. For
    /// example, ("2","ROLE_ID","7","PARTY_NAME","nil") gives ACTION=2, ROLE_ID=7, PARTY_NAME set to
    /// the default guild text, plus app_version and app_res_version.
    /// </summary>
    public void onExtData(params object[] args)
    {
        Dictionary<string, string> extDict = new Dictionary<string, string>();
        string key = string.Empty;
        string value = string.Empty;
        extDict.Add("ACTION", args[0].ToString());
        LoggerHelper.Debug("onExtData:"+args[0].ToString());
        for (int i = 1; i < args.Length; i++)
        {
            key = args[i].ToString();
            // The pre-increment consumes the value slot, so the loop advances two arguments per
            // pass.
            value = args[++i].ToString();
            // Lua nil arrives as the text "nil" and is stored as an empty string.
            if (value == "nil")
            {
                value = string.Empty;
            }
            if (key == "PARTY_NAME" && value == string.Empty)
            {
                value = "无帮派";
            }
            // Dictionary.Add throws on a repeated key, including a pair whose key is ACTION,
            // app_version or app_res_version.
            extDict.Add(key, value);
        }
        extDict.Add("app_version", sw.Loader.GetAppVersionName());
        // The value stored is the literal text "app_res_version", not a version read from
        // anywhere.
        extDict.Add("app_res_version", "app_res_version");
        string json = JsonMapper.ToJson(extDict);
        BralezaHome.instance.setExtData(json);
    }

    /// <summary>
    /// Same pairing and "nil" rules as onExtData, but it does nothing unless the SDK is on and the
    /// platform is not MK.
    /// </summary>
    public void onNewExtData(params object[] args)
    {
        if (!AppConfig.useSDK || isMK)
        {
            return;
        }
        Dictionary<string, string> extDict = new Dictionary<string, string>();
        string key = string.Empty;
        string value = string.Empty;
        extDict.Add("ACTION", args[0].ToString());
        LoggerHelper.Debug("onExtData:" + args[0].ToString());
        for (int i = 1; i < args.Length; i++)
        {
            key = args[i].ToString();
            value = args[++i].ToString();
            if (value == "nil")
            {
                value = string.Empty;
            }
            if (key == "PARTY_NAME" && value == string.Empty)
            {
                value = "无帮派";
            }
            extDict.Add(key, value);
        }
        extDict.Add("app_version", sw.Loader.GetAppVersionName());
        extDict.Add("app_res_version", "app_res_version");
        string json = JsonMapper.ToJson(extDict);
        BralezaHome.instance.setExtData(json);
    }

    /// <summary>
    /// MK-only variant. args[0] is stored under "metric", the pairs follow with no PARTY_NAME
    /// default, and "gameVersion" is appended before the JSON goes to setMKExtData.
    /// </summary>
    public void onMKExtData(params object[] args)
    {
        if (!AppConfig.useSDK || !isMK)
        {
            return;
        }
        Dictionary<string, string> extDict = new Dictionary<string, string>();
        string key = string.Empty;
        string value = string.Empty;
        extDict.Add("metric", args[0].ToString());
        LoggerHelper.Debug("onMKExtData:" + args[0].ToString());
        for (int i = 1; i < args.Length; i++)
        {
            key = args[i].ToString();
            value = args[++i].ToString();
            if (value == "nil")
            {
                value = string.Empty;
            }
            extDict.Add(key, value);
        }
        extDict.Add("gameVersion", Loader.GetAppVersionName());
        string json = JsonMapper.ToJson(extDict);
        BralezaHome.instance.setMKExtData(json);
    }

    /// <summary>
    /// Ignores its arguments and always requests servers with the fixed flag "1". The reply arrives
    /// at getServersCallback.
    /// </summary>
    public void onGetServers(params object[] args)
    {
        BralezaHome.instance.getServers(this.gameObject.name, "getServersCallback", "1");
    }

    /// <summary>
    /// Ignores its arguments and always sends the fixed flag "1". The reply arrives at
    /// selectServerCallback.
    /// </summary>
    public void onSelectServer(params object[] args)
    {
        BralezaHome.instance.selectServer(this.gameObject.name, "selectServerCallback", "1");
    }

    /// <summary>
    /// args[0] is passed separately to sendBIData and is not put in the map. Only the key/value
    /// pairs from index 1 onward, plus the two version entries, go into the JSON. An odd count of
    /// trailing args runs past the end of the array.
    /// </summary>
    public void onSendBIData(params object[] args)
    {
        Dictionary<string, string> extDict = new Dictionary<string, string>();
        string key = string.Empty;
        string value = string.Empty;

        for (int i = 1; i < args.Length; i++)
        {
            key = args[i].ToString();
            value = args[++i].ToString();
            if (value == "nil")
            {
                value = string.Empty;
            }

            extDict.Add(key, value);
        }
        extDict.Add("app_version", sw.Loader.GetAppVersionName());
        extDict.Add("app_res_version", "app_res_version");
        string json = JsonMapper.ToJson(extDict);
        BralezaHome.instance.sendBIData(this.gameObject.name, "sendBIDataCallback", args[0].ToString(), json);
    }

    /// <summary>
    /// Looks up code "1" in the SDK's function-code JSON and invokes it only when the code is
    /// non-empty. The fixed parameter array and the two callback names match invokeSpecialFunction1
    /// and invokeSpecialFunction2 below.
    /// </summary>
    public void onInvokeSpecialFunction(params object[] args)
    {
        string key = "1";
        string funcCodesJson = BralezaHome.instance.getSpecialFunctionCodes();
        JsonData jsonData = JsonMapper.ToObject(funcCodesJson);
        string funcCode = (string)jsonData[key];

        if (!string.IsNullOrEmpty(funcCode))
        {
            string paramsJsonStr = "[\"param1\",\"param2\"]";
            string callBackNameJsonStr = "[\"invokeSpecialFunction1\",\"invokeSpecialFunction2\"]";
            BralezaHome.instance.invokeSpecialFunction(this.gameObject.name, key, paramsJsonStr, callBackNameJsonStr);
        }
    }

    /// <summary>
    /// Handles the init reply, where resultCode 2 means success. On success, "data" is itself a
    /// JSON string and is parsed a second time. Either branch dispatches "sdk.init.ready" with the
    /// outcome.
    /// </summary>
    void initCallback(string result)
    {
        Debug.Log("fastaccess_Unity initCallback:" + result);
        JsonData resultJsonData = JsonMapper.ToObject(result);
        int resultCode = (int)resultJsonData["resultCode"];
        if (resultCode == 2)
        {
            string data = (string)resultJsonData["data"];
            JsonData jsonData = JsonMapper.ToObject(data);

            Debug.Log("fastaccess_Unity init success:" + JsonMapper.ToJson(jsonData));

            string biChannel = (string)jsonData["biChannel"];
            AppConfig.channelName = (string)jsonData["channel"];
            // Both AppConfig.channelId and appPtid come from the manifest channel ID, not from the
            // SDK reply. int.Parse throws FormatException if that metadata is not a plain integer.
            AppConfig.channelId = channelID;
            string appId = channelID;
            AppConfig.SDKInit = true;
			
			ChannelConstant.appPtid = int.Parse(appId);//默认值为渠道ID
            Debug.Log("ChannelConstant.appPtid:" + ChannelConstant.appPtid);

            EventDispatcher.DispatchEvent("sdk.init.ready", true);

        }
        else
        {
            Debug.Log("fastaccess_Unity init fail");
            AppConfig.SDKInit = false;

            EventDispatcher.DispatchEvent("sdk.init.ready", false);
        }

        // Runs after either branch. The channel name is compared lowercased, so "QQHuLian" also
        // matches. After a failed init the name keeps whatever value it held before.
        if (AppConfig.channelName.ToLower() == "qqhulian")
        {
            string qqAid = AndroidUtil.GetQQAid();
            if (!string.IsNullOrEmpty(qqAid))
            {
                PlayerPrefs.SetString("QQAid", qqAid);
            }
        }

        // The MK game IDs are read after init regardless of whether it succeeded.
        if (isMK)
        {
            AppConfig.gameId = BralezaHome.instance.GetMKGameId();
            AppConfig.subGameId = BralezaHome.instance.GetMKSubGameId();
        }
    }

    /// <summary>
    /// resultCode 4 is a successful login and fills both loginCallbackData and loginInfo. Code 3
    /// only logs its detail. Any other code clears the login flag and dispatches
    /// "server.return2.login".
    /// </summary>
    void loginCallback(string result)
    {
        Debug.Log("fastaccess_Unity loginCallback result:" + result);
        JsonData resultJsonData = JsonMapper.ToObject(result);
        int resultCode = (int)resultJsonData["resultCode"];
        if (resultCode == 4)
        {
            JsonData jsonData = resultJsonData["data"];
            LoggerHelper.Debug("fastaccess_Unity onLoginSuccess:" + JsonMapper.ToJson(jsonData));
            BralezaHome.isLogin = true;

            loginCallbackData.nickName = (string)jsonData["nickName"];
            loginCallbackData.uid = (string)jsonData["uid"];
            loginCallbackData.accessToken = (string)jsonData["accessToken"];
            loginCallbackData.channelId = channelID;
            loginCallbackData.channel = (string)jsonData["channel"];
            loginCallbackData.productId = (string)jsonData["productId"];
            loginCallbackData.channelUid = (string)jsonData["channelUid"];
            loginCallbackData.extendInfo = jsonData["extendInfo"];

            Debug.Log("fastaccess_Unity nickName:" + loginCallbackData.nickName + " uid:" + loginCallbackData.uid + " channelId:" + loginCallbackData.channelId + " productId:" + loginCallbackData.productId +
                " channelUid:" + loginCallbackData.channelUid + " channel:" + loginCallbackData.channel + " extendInfo:" + JsonMapper.ToJson(loginCallbackData.extendInfo));

            loginInfo.callbackData.nickName = loginCallbackData.nickName;
            loginInfo.callbackData.uid = loginCallbackData.uid;
            loginInfo.callbackData.accessToken = loginCallbackData.accessToken;
            // Uses AppConfig.channelId set by initCallback, which holds the same value as
            // channelID after a successful init.
            loginInfo.callbackData.channelId = AppConfig.channelId;
            loginInfo.callbackData.channel = loginCallbackData.channel;
            loginInfo.callbackData.productId = loginCallbackData.productId;
            loginInfo.callbackData.channelUid = loginCallbackData.channelUid;
            loginInfo.callbackData.extendInfo = loginCallbackData.extendInfo;

            loginInfo.zoneName = string.Empty;

            // Only non-MK logins decode extend info, so on MK _isLoginByQQ keeps its last value.
            if (!isMK)
            {
                DecodeExtendInfo(ref loginCallbackData.extendInfo);
            }

            PlayerPrefs.SetString("uid", loginCallbackData.channelUid);
            // Lowercased channel plus channel UID. For example, channel "Abc" with channelUid "42"
            // gives "abc-42", which is stored as "phpuid" and used to request the server URL.
            string playerID = loginCallbackData.channel.ToLower() + "-" + loginCallbackData.channelUid;
            PlayerPrefs.SetString("phpuid", playerID);
            LoginMgr.Instance.PlayIDName = playerID;

            ChannelConstant.appPtid = int.Parse(loginCallbackData.channelId);//默认值为渠道ID
            ChannelConstant.subChannel = 0;//默认值为0

            // The order is close LoginUI, then request the server URL for this player ID, then
            // show the loading text.
            EventDispatcher.DispatchEvent("CS_SAY_LUA_CLOSE_UI", "LoginUI");
            EventDispatcher.DispatchEvent("server.request_url", playerID);
            EventDispatcher.DispatchEvent("uilayer.show.loading.info", "请求服务器列表");

        }
        else if (resultCode == 3)
        {
            JsonData dataJsonData = resultJsonData["data"];
            string detail = (string)dataJsonData["detail"];
            string customParams = (string)dataJsonData["customParams"];
            LoggerHelper.Debug("fastaccess_Unity  detail:" + detail + " customParams:" + customParams);
        }
        else
        {
            BralezaHome.isLogin = false;
            EventDispatcher.DispatchEvent("server.return2.login");

        }
    }

    /// <summary>
    /// Reads the optional "isLoginByQQ" flag from the login extend info. It first checks the
    /// serialized JSON text for the key so that a missing key is never indexed, then dispatches
    /// "is_login_by_qq" with the result. The text check matches the name anywhere in the JSON, and
    /// a non-boolean value would make the bool cast throw.
    /// </summary>
    private void DecodeExtendInfo(ref JsonData data)
    {
        string tmpStr = JsonMapper.ToJson(data);
        LoggerHelper.Debug("DecodeExtendInfo:" + tmpStr);
        _isLoginByQQ = false;
        if (tmpStr.Contains("isLoginByQQ"))
        {
            JsonData isLoginByQQ = data["isLoginByQQ"];
            if (isLoginByQQ != null)
            {
                _isLoginByQQ = (bool)isLoginByQQ;
            }
        }
        LoggerHelper.Debug("DecodeExtendInfo:LoginByQQ:" + _isLoginByQQ);
        EventDispatcher.DispatchEvent("is_login_by_qq", _isLoginByQQ);
    }

    /// <summary>
    /// resultCode 7 counts as success. Any other code replaces zfStr with a fixed failure text
    /// after it briefly held the raw result.
    /// </summary>
    void ZFCallback(string result)
    {
        zfStr = "payCallback:::" + result;
        LoggerHelper.Debug("fastaccess_Unity payCallback result:" + result);
        JsonData resultJsonData = JsonMapper.ToObject(result);
        int resultCode = (int)resultJsonData["resultCode"];
        if (resultCode == 7)
        {
            LoggerHelper.Debug("fastaccess_Unity pay success");
        }
        else
        {
            zfStr = "payCallback:::支付失败";
            LoggerHelper.Debug("fastaccess_Unity pay fail");
        }
    }

    void maintenaceCallback(string msg)
    {
        LoggerHelper.Debug("fastaccess_Unity maintenace callback");
    }

    /// <summary>
    /// resultCode 8 releases SDK resources and then quits the application. Any other code shows the
    /// game's own exit prompt through AndroidUtil.ShowExit.
    /// </summary>
    void exitCallback(string result)
    {
        LoggerHelper.Debug("fastaccess_Unity exitCallback result:" + result);
        JsonData resultJsonData = JsonMapper.ToObject(result);
        int resultCode = (int)resultJsonData["resultCode"];
        if (resultCode == 8)
        {
            LoggerHelper.Debug("fastaccess_Unity onChannelExit");
            BralezaHome.instance.releaseResource();//释放SDK资源
			Application.Quit();//退出游戏
        }
        else
        {
            LoggerHelper.Debug("fastaccess_Unity onGameExit");
            AndroidUtil.ShowExit();
        }
    }

    /// <summary>
    /// Named in MKHome.Exit as the callback that asks the game to show its own exit alert.
    /// </summary>
    void ShowGameExitDlgCallback()
    {
        LoggerHelper.Debug("ShowGameExitDlgCallback");
        EventDispatcher.DispatchEvent("SHOW_GAME_EXIT_ALERT", null);
    }

    /// <summary>
    /// Gate that lets lowMemoryCallback run checkGC once, then stays closed until the timer calls
    /// lowMemorycanUnload.
    /// </summary>
    bool canUnload = true;
    /// <summary>
    /// A burst of low-memory notices triggers one checkGC. Later notices return early until the
    /// 5000 timer fires and reopens the gate.
    /// </summary>
    void lowMemoryCallback(string result)
    {
        Debug.Log("《----lowMemoryCallback-----》");

        if (!canUnload)
        {
            return;
        }
        canUnload = false;
        TimerManager2.AddTimer(5000, 0, lowMemorycanUnload);
        AssetsWeakMgr.Instance.checkGC();
    }

    /// <summary>
    /// Deletes its own timer before reopening the gate, so each closed period ends with a single
    /// reset.
    /// </summary>
    void lowMemorycanUnload()
    {
        TimerManager2.DelTimer(lowMemorycanUnload);
        canUnload = true;
    }

    /// <summary>
    /// Forwards to the Lua function DataUserCmdProcessor.requestUserInfo with the argument "6", but
    /// only when a LuaManager instance exists.
    /// </summary>
    void requestUserInfo(string result)
    {
        if (LuaManager.Instance)
        {
            LuaManager.Instance.CallFunction("DataUserCmdProcessor.requestUserInfo", new object[] { "6" });
            Debug.Log("《----requestUserInfo-----》");
        }
        else
        {
            Debug.Log("《----requestUserInfo-----》LuaManager.Instance is nil");
        }
    }

    /// <summary>
    /// resultCode 10 means success and carries "serverInfos" with "serverList" and
    /// "userServerList". Both lists are only logged, one entry per server. On failure the "desc"
    /// text is logged.
    /// </summary>
    void getServersCallback(string result)
    {
        LoggerHelper.Debug("fastaccess_Unity getServersCallback result:" + result);
        JsonData resultJsonData = JsonMapper.ToObject(result);
        int resultCode = (int)resultJsonData["resultCode"];
        if (resultCode == 10)
        {
            LoggerHelper.Debug("fastaccess_Unity onGetServers_Success");
            JsonData serverInfosJD = resultJsonData["serverInfos"];
            JsonData serverListJD = serverInfosJD["serverList"];
            JsonData userServerListJD = serverInfosJD["userServerList"];

            //遍历全部服务器列表
            for (int i = 0; i < serverListJD.Count; i++)
            {
                JsonData serverInfoListJD = serverListJD[i];
                LoggerHelper.Debug("fastaccess_Unity serverId:" + serverInfoListJD["serverId"] + " productId:" + serverInfoListJD["productId"] + " serverName:" + serverInfoListJD["serverName"]);
            }

            //遍历用户服务器列表
            for (int i = 0; i < userServerListJD.Count; i++)
            {
                JsonData serverInfoListJD = userServerListJD[i];
                LoggerHelper.Debug("fastaccess_Unity serverId:" + serverInfoListJD["serverId"] + " productId:" + serverInfoListJD["productId"] + " serverName:" + serverInfoListJD["serverName"]);
            }

        }
        else
        {
            LoggerHelper.Debug("fastaccess_Unity onGetServers_Fail");
            string desc = (string)resultJsonData["desc"];
            LoggerHelper.Debug("fastaccess_Unity desc:" + desc);
        }
    }

    /// <summary>
    /// resultCode 12 means success. Otherwise the "desc" field is logged.
    /// </summary>
    void selectServerCallback(string result)
    {
        JsonData resultJsonData = JsonMapper.ToObject(result);
        int resultCode = (int)resultJsonData["resultCode"];
        if (resultCode == 12)
        {
            LoggerHelper.Debug("fastaccess_Unity onSelectServer_Success");
        }
        else
        {
            LoggerHelper.Debug("fastaccess_Unity onSelectServer_Fail");
            string desc = (string)resultJsonData["desc"];
            LoggerHelper.Debug("fastaccess_Unity desc:" + desc);
        }
    }

    void sendBIDataCallback(string message)
    {
        LoggerHelper.Debug("fastaccess_Unity sendBIDataCallback message=" + message);
    }

    void invokeSpecialFunction1(string jsonResult)
    {
        LoggerHelper.Debug("fastaccess_Unity invokeSpecialFunction1 jsonResult=" + jsonResult);
    }

    void invokeSpecialFunction2(string jsonResult)
    {
        LoggerHelper.Debug("fastaccess_Unity invokeSpecialFunction2 jsonResult=" + jsonResult);
    }

    /// <summary>
    /// 需要casting unity对象后，需要立即释放构造的base对象
    /// </summary>
    public static void Dispose()
    {
        if(_instance != null)
        {
            _instance.ClearAllGroupList();
            _instance.RemoveEventListener();
            _instance = null;
        }
    }

    /// <summary>
    /// Converts the arguments to strings and pads with empty strings up to six. Only the first six
    /// are passed on, so with four args the last two slots are empty, and with more than six the
    /// extras are ignored.
    /// </summary>
    private void onQQHuLian(params object[] arg)
    {
        List<string> argList = new List<string>();
        int count = 6 - arg.Length;
        for (int i = 0; i < arg.Length; i++)
        {
            argList.Add(arg[i].ToString());
        }
        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                argList.Add(string.Empty);
            }
        }
        LoggerHelper.Debug("QQHuLian:" + argList[0] + "\t" + argList[1] + argList[2] + argList[3] + argList[4] + argList[5]);
        BralezaHome.instance.qqHuLian(argList[0], argList[1], argList[2], argList[3], argList[4], argList[5]);
    }


    /// <summary>
    /// On MK the share request is re-dispatched as "sdk.mk.call.ext.data" with method name
    /// "share2Facebook", which reaches CallExtData with five empty arguments. Otherwise the share
    /// goes to BralezaHome, which replies through FaceBookCB.
    /// </summary>
    private void onFacebook(params object[] args)
    {
        if (isMK)
        {
            EventDispatcher.DispatchEvent("sdk.mk.call.ext.data", "share2Facebook");
        }
        else
        {
            BralezaHome.instance.FaceBookShare(gameObject.name);
        }
    }

    void OnFaceBookCallback(bool isSuccess, string msg)
    {
        EventDispatcher.DispatchEvent("sdk.share.facebook.callback", isSuccess, msg);
    }

    /// <summary>
    /// Parses a reply of the form "flag|message". Only an exact lowercase "true" as the first field
    /// counts as success, and the second field becomes the description. For example,
    /// "false|timeout" gives (false, "timeout"), "true" gives (true, ""), and any field after the
    /// second is ignored.
    /// </summary>
    public void FaceBookCB(string str)
    {
        bool isSuccess = false;
        string errorDesc = string.Empty;
        LoggerHelper.Debug("FaceBook callback str = " + str);
        string[] array = str.Split('|');
        if (array.Length > 0)
        {
            if (array[0] == "true")
            {
                isSuccess = true;
            }
            else
            {
                isSuccess = false;
            }
            if (array.Length == 1)
            {
                errorDesc = string.Empty;
            }
            else
            {
                errorDesc = array[1];
            }
        }
        else
        {
            isSuccess = false;
            errorDesc = string.Empty;
        }

        OnFaceBookCallback(isSuccess, errorDesc);
    }

    /// <summary>
    /// Needs a non-null first argument, which is the link. On MK the call is dropped after logging,
    /// and on other platforms the reply goes to FbShareLinkCallback.
    /// </summary>
    private void onFacebookShareLink(params object[] arg)
    {
        if (arg == null || arg.Length<1)
        {
            LoggerHelper.Warning("check onFacebookShareLink arg", true);
            return;
        }
        LoggerHelper.Debug("onFacebookShareLink:" + arg[0].ToString());
        if (!isMK)
        {
            BralezaHome.instance.FacebookShareLink(arg[0].ToString(), "FbShareLinkCallback");
        }
    }

    /// <summary>
    /// Same guard and MK rule as the link share. The first argument is passed to FacebookShareImage
    /// and the reply goes to FbShareImageCallback.
    /// </summary>
    private void onFacebookShareImage(params object[] arg)
    {
        if (arg == null || arg.Length < 1)
        {
            LoggerHelper.Warning("check onFacebookShareImage arg", true);
            return;
        }
        LoggerHelper.Debug("onFacebookShareImage:" + arg[0].ToString());
        if (!isMK)
        {
            BralezaHome.instance.FacebookShareImage(arg[0].ToString(), "FbShareImageCallback");
        }
    }

    /// <summary>
    /// Same guard and MK rule as the link share. The first argument is passed to FacebookShareVideo
    /// and the reply goes to FbShareVideoCallback.
    /// </summary>
    private void onFacebookShareVideo(params object[] arg)
    {
        if (arg == null || arg.Length < 1)
        {
            LoggerHelper.Warning("check onFacebookShareVideo arg", true);
            return;
        }
        LoggerHelper.Debug("onFacebookShareVideo:" + arg[0].ToString());
        if (!isMK)
        {
            BralezaHome.instance.FacebookShareVideo(arg[0].ToString(), "FbShareVideoCallback");
        }
    }

    /// <summary>
    /// Success only when the reply text is exactly "result". The raw reply is forwarded either way,
    /// and a null reply would throw on Equals.
    /// </summary>
    private void FbShareLinkCallback(string result)
    {
        bool success = false;
        if (result.Equals("result"))
        {
            success = true;
        }
        EventDispatcher.DispatchEvent("sdk.share.facebook.link.callback", success, result);
    }

    private void FbShareImageCallback(string result)
    {
        bool success = false;
        if (result.Equals("result"))
        {
            success = true;
        }
        EventDispatcher.DispatchEvent("sdk.share.facebook.image.callback", success, result);
    }

    private void FbShareVideoCallback(string result)
    {
        bool success = false;
        if (result.Equals("result"))
        {
            success = true;
        }
        EventDispatcher.DispatchEvent("sdk.share.facebook.video.callback", success, result);
    }

    /// <summary>
    /// Expects "cmd|token|field...", with at least two fields, or the token lookup throws. Extra
    /// fields are recovered by cutting the "cmd|token|" prefix and splitting again. For example,
    /// "a|t|x|y" drops 4 characters, leaving "x|y", which becomes ["x","y"]. With exactly two
    /// fields the payload is a single-space array.
    /// </summary>
    private void qqHuLianCallback(string result)
    {
        LoggerHelper.Debug("qqHuLian callback : \tresult:" + result);

        string[] resArray = result.Split('|');
        string cmd = resArray[0];
        string token = resArray[1];

        if (resArray.Length > 2)
        {
            result = result.Remove(0, cmd.Length + 1 + token.Length + 1);
            resArray = result.Split('|');
        }
        else
        {
            resArray = new string[] { " " };
        }
        EventDispatcher.DispatchEventMainThread("sdk.qqhulian.callback.listener", cmd, token, resArray);
    }

    /// <summary>
    /// OPPO 游戏中心相关
    /// </summary>
    /// <param name="args"></param>
    public void OpenOppoCenter(params object[] args)
    {
        BralezaHome.instance.OpenOppoCenter();
    }

    /// <summary>
    /// Queries the SDK synchronously and re-dispatches the boolean through the main-thread dispatch
    /// variant.
    /// </summary>
    public void CheckIsOpenFromOppo(params object[] args)
    {
        bool checkRst = BralezaHome.instance.CheckIsOpenFromOppo();
        Debug.Log("CheckIsOpenFromOppo checkRst = " + checkRst);
        EventDispatcher.DispatchEventMainThread("sdk.return.is.open.by.oppo.center", checkRst);
    }

    /// <summary>
    /// Uses the channelUid from the last successful login. Before any login it passes whatever
    /// loginCallbackData holds.
    /// </summary>
    public void GetOppoVipLevelRequest(params object[] args)
    {
        string vipLevel = BralezaHome.instance.GetOppoVipLevelRequest(this.loginCallbackData.channelUid);
        Debug.Log("GetOppoVipLevelRequest str = " + vipLevel);
        EventDispatcher.DispatchEventMainThread("sdk.return.oppo.vip.level", vipLevel);
    }
    /// <summary>
    /// Creates the Java handles if Start did not, for example when useSDK is false or when isMK is
    /// read before Start. Compares the "sdk_platform" metadata with "MK" case-sensitively, and the
    /// result is cached after the first check.
    /// </summary>
    public bool GetIsMK()
    {
        if(jc == null)
        {
            jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        }
        if (!checkedIsMK)
        {
            checkedIsMK = true;
            string sdkStr = jo.Call<string>("GetMetaDataValue", "sdk_platform");
            if (sdkStr.Equals("MK"))
            {
                _isMK = true;
                LoggerHelper.Debug("GetMetaDataValue：：sdk_platform===========MK:" + _isMK);
            }
        }
        return _isMK;
    }
    #region Yoda相关

    /// <summary>
    /// Expects width and height as boxed doubles followed by the URL, client and room ID as
    /// strings, so at least five arguments. Only an empty or null array is rejected. Prepares Yoda
    /// on first use and passes the width truncated to int, so 640.7 is sent as "640".
    /// </summary>
    private void YodaLiveData(params object[] args)
    {
        if (args == null || args.Length == 0)
        {
            return;
        }
        double dialog_width = (double)args[0];
        double dialog_height = (double)args[1];
        string url = (string)args[2];
        string client = (string)args[3];
        string roomID = (string)args[4];

        if (!yodaPrepared)
        {
            YodaPrepare();
        }
        BralezaHome.instance.androidContext().Call("YodaStart", "YodaLiveCallback", roomID, client, url, ((int)dialog_width).ToString());
    }

    /// <summary>
    /// Sends the fixed ID and key to the Java side once and marks Yoda as prepared.
    /// </summary>
    private void YodaPrepare()
    {
        int id = 10020;
        string key = "YOUR_YODA_PUBLIC_KEY";
        BralezaHome.instance.androidContext().Call("YodaPrepare", id.ToString(), key);
        yodaPrepared = true;
    }

    /// <summary>
    /// Turns the two window notices into "audio.yoda.window" true or false. Any other text is
    /// ignored.
    /// </summary>
    public void YodaLiveCallback(string str)
    {
        if (str.CompareTo("YodaWndCreate") == 0)
        {
            EventDispatcher.DispatchEvent("audio.yoda.window", true);
        }
        else if (str.CompareTo("YodaWndClose") == 0)
        {
            EventDispatcher.DispatchEvent("audio.yoda.window", false);
        }
    }

    /// <summary>
    /// Closes the window only if YodaPrepare has run. Otherwise the event does nothing.
    /// </summary>
    private void YodaLiveClose(params object[] args)
    {
        if (yodaPrepared)
        {
            BralezaHome.instance.androidContext().Call("YodaWndClose");
        }
    }

    #endregion

    /// <summary>
    /// Lets the MK-specific event through only on MK, and then handles it exactly like CallExtData.
    /// </summary>
    private void MKCallExtData(params object[] args)
    {
        if (!isMK)
        {
            return;
        }
        CallExtData(args);
    }

    /// <summary>
    /// args[0] is the method name and up to five more args follow, padded with empty strings to
    /// exactly five. For example, ("share2Facebook") sends five empty strings. More than five extra
    /// args would index past the five-slot list and throw.
    /// </summary>
    private void CallExtData(params object[] args)
    {
        List<string> argList = new List<string>();
        string methodName = args[0].ToString();
        for (int i = 1; i < 6; i++)
        {
            argList.Add(string.Empty);
        }
        if (args.Length > 1)
        {
            for (int i = 1; i < args.Length; i++)
            {
                argList[i - 1] = args[i].ToString();
            }
        }
        LoggerHelper.Debug("u3d CallExtData:" + methodName + "(" + argList[0] + "," + argList[1] + "," + argList[2] + "," + argList[3] + "," + argList[4] + ")");
        MKHome.instance.CallExtData(methodName, argList[0], argList[1], argList[2], argList[3], argList[4]);
    }

    /// <summary>
    /// On MK the whole argument array, including the method name, is encoded as one JSON array and
    /// passed to CallExtMethodJson. On other platforms the call is ignored.
    /// </summary>
    private void CallExtMethod(params object[] args)
    {
        if (isMK)
        {
            string json = MiniJSON.jsonEncode(args);
            LoggerHelper.Debug("CallExtMethodJson:"+json);
            MKHome.instance.CallExtMethodJson(json);
        }
    }

    /// <summary>
    /// Calls the Java "GetPermission" method on the SDK's Android context and returns its boolean
    /// result.
    /// </summary>
    public bool GetPermission(string permission)
    {
        return BralezaHome.instance.androidContext().Call<bool>("GetPermission", permission);
    }
}
