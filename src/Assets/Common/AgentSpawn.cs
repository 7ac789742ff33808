/*
 * Spawns the agents and then the manager objects when the scene wakes. Resetting the id counter
 * first makes the spawned agents take ids 0 to spawnCount-1 in spawn order.
 */
using UnityEngine;

public class AgentSpawn : MonoBehaviour
{
    public GameObject UI;
    public GameObject managers;
    
    public GameObject agent;
    public GameObject spawnLocation;
    static public int spawnCount=20;

    void Awake()
    {
        AgentIdComponent.counter = 0;
        for (int i = 0; i < spawnCount; ++i)
        {
            // Instantiate runs each agent's Awake immediately, so each agent takes its id before
            // the next one is created.
            var obj = Instantiate(agent);
            obj.transform.position = spawnLocation.transform.position;
        }
        // The managers are created only after every agent exists, so their setup can find all
        // agent cameras.
        Instantiate(managers);
        System.GC.Collect();

    }

}
