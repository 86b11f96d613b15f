// The example host: plays the part of Unity's player loop, the Android SDK's messages and the Lua
// side's events and calls, read line by line from its input. After each line it runs one frame of
// 20 ms; it ends at the end of its input or when the player quits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using LitJson;
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;

class Program
{
    const BindingFlags Members = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
    static readonly List<GameObject> built = new List<GameObject>();
    static readonly JsonSerializerOptions Readable = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static void Main()
    {
        // What the game's scene and prefabs would hold: the repair dialog and the Lua VM.
        RepairAppAlertUI dialog = Build("RepairAppAlertUI").AddComponent<RepairAppAlertUI>();
        dialog.OK_btn = Build("OK_btn").AddComponent<Button>();
        dialog.Cancel_btn = Build("Cancel_btn").AddComponent<Button>();
        dialog.contentTxt = Build("contentTxt").AddComponent<Text>();
        Build("LuaManager").AddComponent<LuaManager>();

        string line;
        while (!Application.hasQuit && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                Do(line);
                PlayerLoop.RunFrame(20);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.GetType().Name + ": " + e.Message);
            }
        }
    }

    static GameObject Build(string name)
    {
        GameObject go = new GameObject(name);
        built.Add(go);
        return go;
    }

    static void Do(string line)
    {
        string[] words = line.Split(new[] { ' ' }, 3);
        string arg = words.Length > 1 ? words[1] : string.Empty;
        string rest = words.Length > 2 ? words[2] : string.Empty;
        switch (words[0])
        {
            case "dispatch":
                EventDispatcher.DispatchEvent(arg, Values(rest));
                break;
            case "listen":
                EventDispatcher.AddEventListener(arg, args => Console.WriteLine("event " + arg + " " + JsonSerializer.Serialize(args, Readable)));
                break;
            case "send":
                string[] message = rest.Split(new[] { ' ' }, 2);
                Find(arg).SendMessage(message[0], message.Length > 1 ? message[1] : string.Empty);
                break;
            case "call":
                Call(arg, Values(rest));
                break;
            case "click":
                Find(arg).GetComponent<Button>().onClick.Invoke();
                break;
            case "wait":
                for (int ms = 0; ms < int.Parse(arg); ms += 20)
                {
                    PlayerLoop.RunFrame(20);
                }
                break;
            default:
                Console.WriteLine("unknown line: dispatch, listen, send, call, click or wait");
                break;
        }
    }

    static GameObject Find(string name)
    {
        return GameObject.Find(name) ?? built.Find(go => go.name == name);
    }

    // A JSON array as the Lua side passes it: numbers as double, text and booleans as they are.
    static object[] Values(string json)
    {
        if (json.Length == 0)
        {
            return new object[0];
        }
        JsonData array = JsonMapper.ToObject(json);
        object[] values = new object[array.Count];
        for (int i = 0; i < values.Length; i++)
        {
            JsonData value = array[i];
            values[i] = value == null ? null : value.IsString ? (string)value : value.IsBoolean ? (bool)value
                : value.IsDouble || value.IsInt || value.IsLong ? Convert.ToDouble(value.ToString()) : (object)value.ToJson();
        }
        return values;
    }

    // PATH is a type's full name and then members: each member but the last is read; the last is
    // called with the values, or, for a field or property, set to the one value or printed.
    static void Call(string path, object[] values)
    {
        string[] names = path.Split('.');
        int i = names.Length;
        Type type = null;
        while (type == null && --i > 0)
        {
            string typeName = string.Join(".", names, 0, i);
            type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
        }
        if (type == null)
        {
            throw new ArgumentException("no type in " + path);
        }
        object target = null;
        for (; i < names.Length - 1; i++)
        {
            target = Get(type.GetMember(names[i], Members)[0], target);
            type = target.GetType();
        }
        string last = names[names.Length - 1];
        MethodInfo method = type.GetMethods(Members).FirstOrDefault(m => m.Name == last && m.GetParameters().Length == values.Length);
        MemberInfo member = method ?? type.GetMember(last, Members)[0];
        if (method != null)
        {
            ParameterInfo[] parameters = method.GetParameters();
            object result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, values.Select((v, n) => To(v, parameters[n].ParameterType)).ToArray(), null);
            if (method.ReturnType != typeof(void))
            {
                Console.WriteLine("= " + result);
            }
        }
        else if (values.Length == 1 && member is PropertyInfo)
        {
            PropertyInfo property = (PropertyInfo)member;
            property.SetValue(target, To(values[0], property.PropertyType));
        }
        else if (values.Length == 1)
        {
            FieldInfo field = (FieldInfo)member;
            field.SetValue(target, To(values[0], field.FieldType));
        }
        else
        {
            Console.WriteLine("= " + Get(member, target));
        }
    }

    static object Get(MemberInfo member, object target)
    {
        return member is PropertyInfo ? ((PropertyInfo)member).GetValue(target) : ((FieldInfo)member).GetValue(target);
    }

    static object To(object value, Type type)
    {
        return value == null || type == typeof(object) ? value : Convert.ChangeType(value, type);
    }
}
