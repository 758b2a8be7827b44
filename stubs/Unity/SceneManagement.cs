// Stand-in for Unity's scene manager (UnityEngine.SceneManagement): LoadScene asks Engine to run
// the host's builder for that scene at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
        public static void LoadScene(int sceneBuildIndex) { Engine.RequestScene(sceneBuildIndex); }
        public static Scene GetActiveScene() { return new Scene { name = Engine.activeScene, buildIndex = Engine.activeSceneIndex }; }
    }
}
