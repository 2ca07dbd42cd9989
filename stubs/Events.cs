// Stand-in for the Unity engine, written for this project from its callers: events and scenes.
// Not Unity's own code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);

        /// <summary>Calls the listeners as they stood when Invoke began.</summary>
        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>The host's part: name the code that builds a scene, as a scene file would.</summary>
        public static void Register(string sceneName, Action build) => Engine.scenes[sceneName] = build;

        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };

        /// <summary>At the end of the frame (at once outside a frame), every scene object but the
        /// kept ones is destroyed and the named scene is built again.</summary>
        public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName);
    }
}
