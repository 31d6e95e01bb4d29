// Stand-in for Unity's UnityEngine.SceneManagement: one loaded scene at a time, built by the host through Engine.LoadScene.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static readonly List<string> SceneNames = new List<string>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            Engine.SceneLoaded += name =>
            {
                if (sceneLoaded != null)
                {
                    // The mode is always Single here, since this stub keeps one scene; Unity
                    // passes the mode the load used.
                    sceneLoaded(GetActiveScene(), LoadSceneMode.Single);
                }
            };
        }

        public static int sceneCount
        {
            get { return 1; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.ActiveSceneName };
        }

        public static Scene GetSceneAt(int index)
        {
            if (index != 0)
            {
                throw new System.ArgumentException("Invalid scene index " + index);
            }
            return GetActiveScene();
        }

        public static void LoadScene(string sceneName)
        {
            Engine.LoadScene(sceneName);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= SceneNames.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded: not in SceneManager.SceneNames");
                return;
            }
            LoadScene(SceneNames[sceneBuildIndex]);
        }
    }
}
