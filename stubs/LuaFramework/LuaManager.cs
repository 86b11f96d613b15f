// Stand-in for the Lua VM that runs the game's scripts (not in this cut): it records and prints each
// call.
using System.Collections.Generic;
using UnityEngine;

namespace LuaFramework
{
    public class LuaManager : MonoBehaviour
    {
        public static LuaManager Instance;
        public static readonly List<string> calls = new List<string>();

        void Awake()
        {
            Instance = this;
        }

        public void CallFunction(string name, params object[] args)
        {
            string call = name + "(" + string.Join(", ", args) + ")";
            calls.Add(call);
            Debug.Log("lua." + call);
        }
    }
}
