using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Also runs in edit mode.
/// </summary>
[ExecuteInEditMode]
public class SelectCubeMeshProcessing : MonoBehaviour {
    public Vector3[] verts, normals, oNormals;
    private Mesh mesh;
    void OnValidate()
    {

        if(mesh==null)
        {
            // In the editor this is the shared mesh asset, while Start uses an instance copy.
            // oNormals is captured so OnDestroy can restore it.
            mesh = GetComponent<MeshFilter>().sharedMesh;
            oNormals = mesh.normals;
        }
        init();
    }

    void Start () {
		mesh = GetComponent<MeshFilter>().mesh;
        oNormals = mesh.normals;
        init();
	}
    void init()
    {
        
        verts = mesh.vertices;                                                              //get the vertices of the mesh
        normals = new Vector3[oNormals.Length];
        // Always starts from the captured normals, so repeated calls do not compound.
        System.Array.Copy(oNormals, normals, oNormals.Length);                              //duplicate the normals array

        // Vertices are grouped by exact position, so split vertices at a corner get one common
        // normal.
        var unique = new Dictionary<Vector3, List<int>>();                                  //contains a a list of vertices that share the position

        for(var i = 0; i < verts.Length; i++)                                               //loop through all the vertices
        {
            var p = verts[i];
            List<int> l;
            if(unique.ContainsKey(p))                                                       //if p exsist in unique dictionary go to it else create new key
                l = unique[p];
            else
            {
                l = new List<int>();
                unique[p] = l;
            }
            l.Add(i);                                                                       //add the vertex index to the dictionary
        }

        foreach(var kvp in unique.Values)                                                   //loop through the dictionary to recalculate the normals
        {

            var n = Vector3.zero;
            foreach(var i in kvp)                                                           //loop through the list to calculate the summed normal
            {
                n += normals[i];
            }
            // The average is divided by each scale axis, then normalized. An averaged (0.707,
            // 0.707, 0) with scale (2, 1, 1) becomes (0.447, 0.894, 0). A zero scale axis gives
            // non-finite normals.
            n /= kvp.Count;                                                                 //averages the normal

            n.x /= transform.localScale.x;                                                  //compensate for scale
            n.y /= transform.localScale.y;                                                  //compensate for sacle
            n.z /= transform.localScale.z;                                                  //compensate for sacle

            n.Normalize();                                                                  //ensure consistency

            foreach (var i in kvp)                                                          //reassign the normals to the mesh
            {
                normals[i] = n;
            }
        }

        mesh.normals = normals;
    }
	void Update () {
        // Normals depend on localScale, so they are recomputed whenever the transform changes.
        if (transform.hasChanged)
            init();                                                                         //recalculate the normals each time the position changes
	}

    void OnDestroy()
    {
        if (mesh == null)
            return;
        // Puts back the normals captured before any averaging.
        mesh.normals = oNormals;                                                            //reset mesh back to original mesh when script is removed
    }

    void OnDrawGizmosSelected()                                                             //mostly used for testing
    {
        if(verts == null || normals == null)
        {
            init();
        }
        for (var i=0; i<verts.Length; i++)
        {
            Vector3 v = transform.TransformPoint(verts[i]);
            // Draws each normal as a one-unit local line from its vertex.
            Vector3 n = transform.TransformPoint(verts[i] + normals[i]);
            Debug.DrawLine(v, n, Color.blue);

        }
    }
}
