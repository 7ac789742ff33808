/*
 * Slides the side bar 200 units left when it opens and right when the same color is pressed again;
 * picking another color while open only changes the remembered color. An empty string means
 * closed.
 */
using UnityEngine;
using UnityEngine.UI;
using SimulationData;
using System.IO.Compression;


public class SideMenu : MonoBehaviour
{
    string currentColor = "";

    public void OpenCloseSideBar(string color)
    {
        if (color == currentColor)
        {
            this.gameObject.transform.Translate(new Vector3(200, 0, 0));
            currentColor = "";
        }
        else if (currentColor == "")
        {
            this.gameObject.transform.Translate(new Vector3(-200, 0, 0));
            currentColor = color;
        }
        else
        {
            currentColor = color;
        }
    }
}
