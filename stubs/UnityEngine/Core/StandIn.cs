// The engine stand-in's own calls (no Unity counterpart): the host and tests set the stand-in up, register
// scenes and prefabs, run frames and act as the player's finger.
using System;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandIn
    {
        public static Action<string> Log = Console.WriteLine;

        // Destroys every object and clears time, input, coroutines and scenes; keeps registered scenes/prefabs.
        public static void Reset(string persistentDataPath, string resourcesFolder)
        {
            PlayerLoop.Clear();
            Resources.ResetForStandIn(resourcesFolder);
            SceneManager.ResetForStandIn();
            Input.ResetForStandIn();
            Time.ResetForStandIn();
            Application.ResetForStandIn(persistentDataPath);
            PlayerPrefs.ResetForStandIn();
            EventSystem.current = null;
        }

        public static void RegisterScene(string name, Action build) { SceneManager.builders[name] = build; }

        public static void RegisterPrefab(string path, Action<GameObject> build) { Resources.builders[path] = build; }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) PlayerLoop.Frame();
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 5000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                PlayerLoop.Frame();
            }
            return condition();
        }

        // The app going to the background (true) or coming back (false).
        public static void SetPaused(bool paused)
        {
            PlayerLoop.SendAll("OnApplicationPause", paused);
        }

        public static void SetMouse(Vector3 position, bool held) { Input.SetMouse(position, held); }

        public static void SetTouches(params Touch[] touches) { Input.SetTouches(touches); }

        public static void SetKey(KeyCode key, bool held) { Input.SetKey(key, held); }

        // Runs the action at the start of the next frame (dropped by a reset); plug-in stand-ins answer with it.
        public static void Later(Action action) { PlayerLoop.pending.Add(action); }

        // A tap on the object: pointer down, up and click go to the nearest handlers from it upwards.
        public static void Click(GameObject target)
        {
            PointerEventData data = Pointer(target, Vector2.zero);
            EventSystem.pointerOver = target;
            try
            {
                ExecuteEvents.Execute<IPointerDownHandler>(target, h => h.OnPointerDown(data));
                ExecuteEvents.Execute<IPointerUpHandler>(target, h => h.OnPointerUp(data));
                ExecuteEvents.Execute<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            }
            finally
            {
                EventSystem.pointerOver = null;
            }
        }

        // A drag over the object from one screen point to another in a few frames.
        public static void Drag(GameObject target, Vector2 from, Vector2 to)
        {
            const int steps = 5;
            PointerEventData data = Pointer(target, from);
            EventSystem.pointerOver = target;
            try
            {
                ExecuteEvents.Execute<IPointerDownHandler>(target, h => h.OnPointerDown(data));
                ExecuteEvents.Execute<IBeginDragHandler>(target, h => h.OnBeginDrag(data));
                for (int i = 1; i <= steps; i++)
                {
                    Vector2 p = Vector2.Lerp(from, to, i / (float)steps);
                    data.delta = p - data.position;
                    data.position = p;
                    ExecuteEvents.Execute<IDragHandler>(target, h => h.OnDrag(data));
                    RunFrames(1);
                }
                ExecuteEvents.Execute<IEndDragHandler>(target, h => h.OnEndDrag(data));
                ExecuteEvents.Execute<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            }
            finally
            {
                EventSystem.pointerOver = null;
            }
        }

        static PointerEventData Pointer(GameObject target, Vector2 at)
        {
            return new PointerEventData(EventSystem.current) { position = at, pressPosition = at };
        }
    }
}
