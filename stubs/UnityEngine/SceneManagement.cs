// Stand-in for the Unity engine (UnityEngine.SceneManagement), written for this program: the
// active scene's name, and loads that happen at the end of the frame (every object of the old
// scene destroyed, "Scene loaded: <name>" printed).
namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        internal Scene(string name) { this.name = name; }

        public string name { get; }
    }

    public static partial class SceneManager
    {
        static Scene s_active;
        static string s_pending;
        static AsyncOperation s_pendingOp;
        internal static void ResetScenes(string sceneName)
        {
            s_active = new Scene(sceneName);
            s_pending = null;
            s_pendingOp = null;
        }

        public static Scene GetActiveScene()
        {
            return s_active;
        }

        /// <summary>The switch happens at the end of the current frame.</summary>
        public static void LoadScene(string sceneName)
        {
            s_pending = sceneName;
            s_pendingOp = null;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            s_pending = sceneName;
            s_pendingOp = new AsyncOperation();
            return s_pendingOp;
        }

        internal static void ApplyPendingLoad()
        {
            if (s_pending == null) return;
            string name = s_pending;
            AsyncOperation op = s_pendingOp;
            s_pending = null;
            s_pendingOp = null;
            EngineHost.UnloadScene();
            s_active = new Scene(name);
            EngineHost.Print($"Scene loaded: {name}");
            EngineHost.SceneBuilder?.Invoke(name);
            if (op != null) op.m_done = true;
        }
    }
}
