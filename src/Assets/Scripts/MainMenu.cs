/*
 * Drives the start menu. The slider and the text field both write the agent count into
 * AgentSpawn.spawnCount. OnStart parses the origin fields, initializes GPSUtility with them and
 * loads the next scene while showing the loading panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
//For loading put canvas to active and wait for load to finish.
public class MainMenu : MonoBehaviour
{

    public GameObject agentCountPanel;
    public GameObject LoadPanel;
    public GameObject agentCountText;
    public Slider slider;
    public InputField countField;
    public LLInputFields originFields;


    void Start()
    {
        Debug.Log(AgentSpawn.spawnCount);

        slider.value = AgentSpawn.spawnCount;
        countField.text = "" + AgentSpawn.spawnCount;
        // Copies each placeholder into its field so that an untouched field still holds a number
        // OnStart can parse.
        originFields.latField.text = originFields.latField.placeholder.GetComponent<Text>().text;
        originFields.longField.text = originFields.longField.placeholder.GetComponent<Text>().text;
        originFields.altField.text = originFields.altField.placeholder.GetComponent<Text>().text;
    }

    [System.Serializable]
    public struct LLInputFields
    {
        public InputField latField;
        public InputField longField;
        public InputField altField;
    }

    public void OnStart()
    {
        // an origin that is not a number leaves the menu as it is
        if (!float.TryParse(originFields.latField.text, NumberStyles.Float, CultureInfo.InvariantCulture, out float lat)
            || !float.TryParse(originFields.longField.text, NumberStyles.Float, CultureInfo.InvariantCulture, out float lon)
            || !float.TryParse(originFields.altField.text, NumberStyles.Float, CultureInfo.InvariantCulture, out float alt))
            return;
        LoadPanel.SetActive(true);
        GPSUtility.LatLongAltData data = new GPSUtility.LatLongAltData(lat, lon, alt);
        GPSUtility.Init(data);
        SceneManager.LoadScene("BlankToLoad");
    }

    IEnumerator LoadNextScene(string sceneName)
    {
        // With activation held back, Unity stops reporting progress at 0.9, so the 0.8 check is
        // what lets the scene finish loading.
        AsyncOperation a = SceneManager.LoadSceneAsync(sceneName);
        a.allowSceneActivation = false;

        while (!a.isDone)
        {

            if (a.progress >= 0.8f)
            {
                a.allowSceneActivation = true;
            }


            yield return null;

        }
    }

    public void OnSlider(Slider slider)
    {
        // The cast truncates any fractional slider value.
        AgentSpawn.spawnCount = (int)slider.value;
        countField.text = "" + slider.value;
    }

    public void OnTextEnter(string i)
    {
        int _value;
        // Text that is not an integer leaves the slider and the count unchanged.
        if (!int.TryParse(i, out _value))
        {
        }
        else
        {
            // The slider clamps the value to its own range, while spawnCount takes the typed
            // number as given.
            slider.value = _value;
            AgentSpawn.spawnCount = _value;
        }
    }
}
