// Stand-in for UnityEngine.UI (Image, Button), UnityEngine.Events (UnityEvent) and
// UnityEngine.SceneManagement (SceneManager, Scene): the members src/ calls, plus the button's
// onClick that the start wires and clicks. Graphics only hold what is set on them.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
        public string name;
    }

    public static class SceneManager
    {
        /// <summary>The scene is replaced at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => EngineHost.LoadScene(sceneBuildIndex);
        public static void LoadScene(string sceneName) => EngineHost.LoadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { buildIndex = EngineHost.ActiveScene, name = EngineHost.SceneName(EngineHost.ActiveScene) };
    }
}
