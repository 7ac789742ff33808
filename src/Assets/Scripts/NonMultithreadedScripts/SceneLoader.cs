/*
 * Loads each listed scene additively, one at a time, on top of the current scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
public class SceneLoader : MonoBehaviour
{
    public GameObject LoadPanel;
    public List<string> scenes;

    void Start()
    {
        // Without a list, nothing is loaded.
        if(scenes==null)
                return;
        StartCoroutine(LoadScene());
    }

    IEnumerator LoadScene()
    {
        foreach (string s in scenes)
        {
            AsyncOperation async = SceneManager.LoadSceneAsync(s, LoadSceneMode.Additive);
            // Waits until one scene has finished loading before starting the next, so the scenes
            // load in list order.
            while (!async.isDone)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
