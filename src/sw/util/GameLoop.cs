using UnityEngine;

namespace sw.util
{
    /// <summary>
    /// Ticks the game's timers and delivers the events queued for the main thread, once a frame, from
    /// its own GameObject, which it creates on first use.
    /// </summary>
    public class GameLoop : MonoBehaviour
    {
        private static GameLoop _instance;

        public static void Ensure()
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("GameLoop");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<GameLoop>();
            }
        }

        void Update()
        {
            TimerManager2.Tick();
            EventDispatcher.DeliverMainThreadEvents();
        }
    }
}
