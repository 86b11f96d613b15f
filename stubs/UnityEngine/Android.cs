// Stand-in for the Android side, not Android itself: Unity's Java bridge and the game's activity with
// the channel SDK behind it (sign-in, payment, sharing, live window). It records and prints each call
// and answers what the host set; it never calls back by itself and answers no payment as made: the
// SDK's replies reach the game as messages that the host sends.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        // Not Unity API: the calls that reached the activity, and the answers that the host set for
        // "method:firstArgument" or "method".
        public static readonly List<KeyValuePair<string, object[]>> calls = new List<KeyValuePair<string, object[]>>();
        static readonly Dictionary<string, object> answers = new Dictionary<string, object>();

        public static void SetAnswer(string key, object value)
        {
            answers[key] = value;
        }

        public void Call(string methodName, params object[] args)
        {
            calls.Add(new KeyValuePair<string, object[]>(methodName, args));
            Debug.Log("activity." + methodName + "(" + string.Join(", ", args) + ")");
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            object answer;
            if (!(args.Length > 0 && answers.TryGetValue(methodName + ":" + args[0], out answer)) && !answers.TryGetValue(methodName, out answer))
            {
                answer = typeof(T) == typeof(string) ? string.Empty : default(T);
            }
            return (T)Convert.ChangeType(answer, typeof(T));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        static readonly AndroidJavaObject currentActivity = new AndroidJavaObject();

        public AndroidJavaClass(string className)
        {
        }

        // Only com.unity3d.player.UnityPlayer's currentActivity is asked for: the one activity.
        public T GetStatic<T>(string fieldName)
        {
            return (T)(object)currentActivity;
        }
    }
}
