/*
 * On Awake, additively loads each listed scene by name unless it is already present, either at
 * once or in the background depending on the entry's flag.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneAddLoader : MonoBehaviour
{
    [System.Serializable]
    public class LoadInfo
    {
        public string Name;
        public bool IsAsync;
    }

    public LoadInfo[] Scenes;

    void Awake()
    {
        foreach (LoadInfo info in Scenes)
        {
            // A valid scene means the scene manager already has a scene of that name, so it is not
            // loaded a second time.
            if (SceneManager.GetSceneByName(info.Name).IsValid())
            {
                continue;
            }
            if (info.IsAsync == false)
            {
                SceneManager.LoadScene(info.Name, LoadSceneMode.Additive);
            }
            else
            {
                var operation = SceneManager.LoadSceneAsync(info.Name, LoadSceneMode.Additive);
                // Background loads get the lowest priority and may activate as soon as they
                // finish.
                operation.priority = 0;
                operation.allowSceneActivation = true;
            }
        }
    }
}
