// Stand-in for the Unity engine (not Unity's code): SceneManager; scenes are builders the host registers by name.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { buildIndex = Host.ActiveSceneIndex };
        }

        // Loads at the start of the next frame.
        public static void LoadScene(string sceneName) { Request(Host.SceneIndex(sceneName), sceneName, null); }
        public static void LoadScene(int sceneBuildIndex) { Request(sceneBuildIndex, "#" + sceneBuildIndex, null); }
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            // Unlike Unity, which returns null for a scene not in the build, this always returns
            // an operation.
            var op = new AsyncOperation();
            Request(Host.SceneIndex(sceneName), sceneName, op);
            return op;
        }

        private static void Request(int index, string label, AsyncOperation op)
        {
            if (index < 0 || index >= Host.SceneCount)
            {
                Debug.LogError("Scene '" + label + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Host.RequestLoad(index, op);
        }
    }
}
