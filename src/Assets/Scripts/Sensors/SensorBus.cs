using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//this is a sensor bus that managages all of the sensors. Can't figure out a better way
//to do this, maybe you just shouldn't use monbehaviours?? There doesn't seem to be a non-behavior
//way to do coroutines.... 
public class SensorBus : MonoBehaviour
{
    private List<BaseSensor> sensors;
    // Start is called before the first frame update
    void Start()
    {
        sensors = new List<BaseSensor>();
        sensors.AddRange(GetComponentsInChildren<BaseSensor>());
        foreach(var s in sensors)
        {
            // One coroutine per child sensor found at Start. Sensors added later get none.
            StartCoroutine(sensorSend(s));
        }
    }

    private IEnumerator sensorSend(BaseSensor s)
    {
        while (true)
        {
            // Waits 1/reshRateHz real seconds, so 10 Hz gives 0.1 s. A rate of zero yields
            // infinity and the wait never ends.
            yield return new WaitForSecondsRealtime(1.0f / s.reshRateHz);
            if(s.debugLog)
            {
                string log = string.Format("{0}:{1} sending message. TS: {2}",
                     s.GetType(), s.id, Time.time);
                Debug.Log(log);
            }   
        }
    }
}
