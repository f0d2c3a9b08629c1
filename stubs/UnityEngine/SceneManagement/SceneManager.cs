// Stand-in for Unity's UnityEngine.SceneManagement: one scene (the start scene the host builds) in the build.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly int _buildIndex;

        internal Scene(int buildIndex)
        {
            _buildIndex = buildIndex;
        }

        public int buildIndex
        {
            get { return _buildIndex; }
        }
    }

    /// <summary>The build holds only the start scene, index 0; there is no other scene to load.</summary>
    public static class SceneManager
    {
        public static int sceneCountInBuildSettings
        {
            get { return 1; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(0);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded: only the start scene is in the build");
        }
    }
}
