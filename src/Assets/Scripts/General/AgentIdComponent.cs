/*
 * Gives each agent a sequential id from a shared static counter, in the order the agents wake.
 */
using UnityEngine;

public class AgentIdComponent : MonoBehaviour
{
    static public int counter=0;


    
    [SerializeField]
    int id;

    public int compId
    {
        get { return id; }
    }

    public void Awake()
    {
        
        this.id = counter;
        counter += 1;
    }
}
