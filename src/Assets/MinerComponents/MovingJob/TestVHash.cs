using FlexibleNativeTypes;
using UnityEngine;

public class TestVHash : MonoBehaviour
{
    NativeVec3Hashset tHash;
    // Start is called before the first frame update
    void Start()
    {
        // Adds x = 0 through 19, so each Contains check below should log true.
        tHash = new NativeVec3Hashset(true);
        for(int i = 0; i < 20; i++)
        {
            tHash.Add(new Vector3(i, 0.0f, 0.0f));
        }

        for(int i = 0; i < 20; i++)
        {
            Vector3 v = new Vector3(i, 0.0f, 0.0f);
            Debug.Log(tHash.Contains(v));
        }
        tHash.Dispose();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
