/*
 * Resets the game's static state before every test and gives the tests helpers to drive it. Home
 * sets the platform answer, creates the SDK root and runs one 20 ms frame. Message and Dispatch
 * feed it native replies and game events. Listen, Sent, Registered and Log read back what it did.
 * All of this state is static and shared, so parallel test runs are switched off for the assembly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using sw;
using sw.game;
using sw.util;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game's singletons and the scene are static: each test starts a fresh game in the one scene.
/// </summary>
public abstract class GameTest
{
    protected GameTest()
    {
        // Dispose drops the previous test's event listeners, and the old root object is then
        // switched off.
        BaseHome.Dispose();
        GameObject root = GameObject.Find("BaseSDKRoot");
        if (root)
        {
            root.SetActive(false);
        }
        // Clearing VoiceMgr's private static instance by reflection makes the next use build a
        // fresh one.
        typeof(VoiceMgr).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        foreach (Type type in new[] { typeof(EventDispatcher), typeof(TimerManager2), typeof(YunvaIM.EventListenerManager) })
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                // Each private static field of these types must hold an object with a public
                // parameterless Clear. Otherwise GetMethod gives null and this line throws.
                field.FieldType.GetMethod("Clear").Invoke(field.GetValue(null), null);
            }
        }
        AndroidJavaObject.calls.Clear();
        // The default fake-activity answers are channel id "1001", an empty platform (not MK) and
        // permission granted.
        AndroidJavaObject.SetAnswer("GetMetaDataValue:game_php_channel_id", "1001");
        AndroidJavaObject.SetAnswer("GetMetaDataValue:sdk_platform", string.Empty);
        AndroidJavaObject.SetAnswer("GetPermission", true);
        AppConfig.useSDK = true;
        AppConfig.channelName = string.Empty;
        BralezaHome.isLogin = false;
        InitConfig.Instance.noYunVa = false;
    }

    protected static BaseHome Home(bool mk = false)
    {
        AndroidJavaObject.SetAnswer("GetMetaDataValue:sdk_platform", mk ? "MK" : string.Empty);
        BaseHome home = BaseHome.Instance;
        // The SDK init is sent only at this first frame.
        PlayerLoop.RunFrame(20);
        return home;
    }

    protected static void Message(string method, string text = "")
    {
        GameObject.Find("BaseSDKRoot").SendMessage(method, text);
    }

    protected static void Dispatch(string name, params object[] args)
    {
        EventDispatcher.DispatchEvent(name, args);
    }

    protected static List<object[]> Listen(string name)
    {
        List<object[]> got = new List<object[]>();
        EventDispatcher.AddEventListener(name, args => got.Add(args));
        return got;
    }

    // The arguments of the last call of that method that reached the activity, else null.
    protected static object[] Sent(string method)
    {
        // When no call matches, LastOrDefault gives the default pair, whose Value is null.
        return AndroidJavaObject.calls.LastOrDefault(call => call.Key == method).Value;
    }

    // How many listeners the event has now.
    protected static int Registered(string name)
    {
        IDictionary listeners = (IDictionary)typeof(EventDispatcher).GetField("listeners", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        return listeners.Contains(name) ? ((ICollection)listeners[name]).Count : 0;
    }

    protected static void Wait(int ms)
    {
        // Frames are 20 ms, so an ms that is not a multiple of 20 is rounded up: Wait(30) runs two
        // frames, 40 ms.
        for (int t = 0; t < ms; t += 20)
        {
            PlayerLoop.RunFrame(20);
        }
    }

    protected static string Log(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            // The console is restored even when action throws, so later output is not lost.
            Console.SetOut(console);
        }
        return log.ToString();
    }
}
