/*
 * Forwards calls from Unity to the current Android activity, which it looks up through Unity's
 * UnityPlayer class. One lazily created shared instance caches that activity, and every call
 * method runs a Java method on it with string arguments.
 */
using UnityEngine;

public class MKHome
{
    private static MKHome _instance;
    private AndroidJavaObject jo;

    public MKHome() { }

    public static MKHome instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MKHome();
            }
            return _instance;
        }
    }

    public AndroidJavaObject GetAndroidContext()
    {
        // The activity is fetched once and cached, so later calls reuse the same reference.
        if (jo == null)
        {
            AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            jo = cls.GetStatic<AndroidJavaObject>("currentActivity");
        }
        return jo;
    }

    public void Exit(string gameObject, string callbackMethod, string showExitDlgCallback)
    {
        GetAndroidContext().Call("doExit", gameObject, callbackMethod, showExitDlgCallback);
    }

    /// <summary>
    /// 通用方法调用android上下文:GetAndroidContext()
    /// </summary>
    /// <param name="methodName">方法名称,例如:login</param>
    /// <param name="param1">参数一</param>
    /// <param name="param2">参数二</param>
    /// <param name="param3">参数三</param>
    /// <param name="param4">参数四</param>
    /// <param name="param5">参数五</param>
    public void CallExtData(string methodName, string param1, string param2, string param3, string param4, string param5)
    {
        // The Java method is always CallExtData; methodName only travels as its first argument,
        // before the five parameters.
        GetAndroidContext().Call("CallExtData", methodName, param1, param2, param3, param4, param5);
    }
    public void CallExtMethodJson(string jsonStr)
    {
        // The whole JSON payload goes across as one string.
        GetAndroidContext().Call("CallExtMethodJson", jsonStr);
    }

}
