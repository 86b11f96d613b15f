/*
 * Forwards the game's channel SDK requests to the Android activity that hosts Unity. A single
 * instance, made on first use, looks up that activity once through androidContext and keeps it.
 * Each request method then calls the activity method of the same name, with its arguments
 * unchanged and in the same order, and the methods with a result hand back the activity's answer.
 * Calls return when the activity method returns; the GameObject and callback names given to init
 * and the others are only strings passed across.
 */
using UnityEngine;
using mitevex.sdk;

/// <summary>
/// The channel SDK's entry point: each request goes to the Android activity's method of the same
/// name, with the same arguments.
/// </summary>
public class BralezaHome : IHomeInterface
{
    private static BralezaHome _instance;
    /// <summary>
    /// The activity object, null until androidContext first runs and then reused by every call.
    /// </summary>
    private AndroidJavaObject jo;

    public static bool isLogin = false;

    /// <summary>
    /// Created on the first read and kept for the rest of the process; nothing here resets it.
    /// </summary>
    public static BralezaHome instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new BralezaHome();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Looks up the current activity once and caches it.
    /// </summary>
    public AndroidJavaObject androidContext()
    {
        if (jo == null)
        {
            // Unity's Java bridge exposes the running activity as UnityPlayer's static
            // currentActivity field, so the class handle is needed first.
            AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            jo = cls.GetStatic<AndroidJavaObject>("currentActivity");
        }
        return jo;
    }

    /// <summary>
    /// AndroidJavaObject.Call finds the Java method by its name and by the count and types of its
    /// arguments, so the activity's init must take six strings in this order.
    /// </summary>
    public void init(string gameObject, string initCallback, string loginCallback, string zfCallback, string maintenaceCallback, string qqHuLianCallback)
    {
        androidContext().Call("init", gameObject, initCallback, loginCallback, zfCallback, maintenaceCallback, qqHuLianCallback);
    }

    public void login(string serverFlag)
    {
        androidContext().Call("login", serverFlag);
    }

    public void logout(string param)
    {
        androidContext().Call("logout", param);
    }

    public void exit(string gameObject, string callbackMethod)
    {
        androidContext().Call("exit", gameObject, callbackMethod);
    }

    public void ZF(int price, string param1, string param2, string param3, string param4)
    {
        // The price crosses as a Java int, so the activity's ZF must take an int followed by four
        // strings.
        androidContext().Call("ZF", price, param1, param2, param3, param4);
    }

    public void setExtData(string json)
    {
        androidContext().Call("setExtData", json);
    }

    public void setMKExtData(string json)
    {
        androidContext().Call("setMKExtData", json);
    }

    public void getServers(string gameObject, string callbackMethod, string param)
    {
        androidContext().Call("getServers", gameObject, callbackMethod, param);
    }

    public void selectServer(string gameObject, string callbackMethod, string param)
    {
        androidContext().Call("selectServer", gameObject, callbackMethod, param);
    }

    public void sendBIData(string gameObject, string callbackMethod, string eventName, string json)
    {
        androidContext().Call("sendBIData", gameObject, callbackMethod, eventName, json);
    }

    public string getSpecialFunctionCodes()
    {
        return androidContext().Call<string>("getSpecialFunctionCodes");
    }

    public void invokeSpecialFunction(string gameObject, string funcCode, string paramsJson, string callbackNamesJson)
    {
        androidContext().Call("invokeSpecialFunction", gameObject, funcCode, paramsJson, callbackNamesJson);
    }

    public string GetMKGameId()
    {
        // Returns the activity's answer as it is; nothing here stores the game ids.
        return androidContext().Call<string>("GetMKGameId");
    }

    public string GetMKSubGameId()
    {
        return androidContext().Call<string>("GetMKSubGameId");
    }

    public void releaseResource()
    {
        androidContext().Call("releaseResource");
    }

    public void qqHuLian(string param1, string param2, string param3, string param4, string param5, string param6)
    {
        androidContext().Call("qqHuLian", param1, param2, param3, param4, param5, param6);
    }

    public void FaceBookShare(string gameObject)
    {
        androidContext().Call("FaceBookShare", gameObject);
    }

    public void FacebookShareLink(string link, string callbackMethod)
    {
        androidContext().Call("FacebookShareLink", link, callbackMethod);
    }

    public void FacebookShareImage(string image, string callbackMethod)
    {
        androidContext().Call("FacebookShareImage", image, callbackMethod);
    }

    public void FacebookShareVideo(string video, string callbackMethod)
    {
        androidContext().Call("FacebookShareVideo", video, callbackMethod);
    }

    public void OpenOppoCenter()
    {
        androidContext().Call("OpenOppoCenter");
    }

    public bool CheckIsOpenFromOppo()
    {
        // Call<bool> reads the result as a boolean, so the activity's method must return a Java
        // boolean.
        return androidContext().Call<bool>("CheckIsOpenFromOppo");
    }

    public string GetOppoVipLevelRequest(string channelUid)
    {
        return androidContext().Call<string>("GetOppoVipLevelRequest", channelUid);
    }
}
