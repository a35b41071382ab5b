// Stand-in for the Unity engine (which can't be had here): UI elements, which hold their values
// and draw nothing. The host sets each rectangle.
namespace UnityEngine
{
    public class RectTransform
    {
        public Rect rect;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform = new RectTransform();
    }

    public class Image : Graphic { }

    public class Text : Graphic
    {
        public string text = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The name of the last scene loaded, for the host.</summary>
        public static string LoadedSceneName { get; private set; }

        /// <summary>Destroys every scene object; the host builds or shows the named scene.</summary>
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject Root in GameObject.s_Roots.ToArray()) Object.Destroy(Root);
            LoadedSceneName = sceneName;
        }
    }
}
