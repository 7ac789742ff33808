/*
 * Wraps a TextMesh's text onto several lines when its rendered width is too large. Start reapplies
 * the existing text through Set3DText, which falls back to BreakUpString when the bounds check
 * fails.
 */
using UnityEngine;

public class ThreeDTextFormat : MonoBehaviour
{
    TextMesh mesh;
    public float maxWidth = .6f;
    string initialText = "";

    // Start is called before the first frame update
    private void Start()
    {
        mesh = gameObject.GetComponent<TextMesh>();
        initialText = mesh.text;
        Set3DText(initialText);
    }

    public void Set3DText(string text)
    {
        mesh.text = text;
        if (!CheckBoundsOfMesh())
        {
            mesh.text = ""; //delete the current text
            BreakUpString(text);
        }
    }

    bool CheckBoundsOfMesh()
    {
        // extents is half the bounds size, so the default 0.6 allows a world width up to 1.2.
        float width = mesh.GetComponent<Renderer>().bounds.extents.x;
        if (width > maxWidth)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    void BreakUpString(string incomingString)
    {
        string[] incomingWords = incomingString.Split(' ');



        int charCount = 0;

        for (int i = 0; i < incomingWords.Length; i++)
        {
            incomingWords[i] += " ";
        }

        // Wrapping counts characters, not width: each word keeps a trailing space, and once the
        // running count passes 15 a newline goes before that word and the count restarts at its
        // length including the newline. "alpha beta gamma" gives "alpha beta \ngamma ".
        for (int i = 0; i < incomingWords.Length; i++)
        {
            charCount += incomingWords[i].Length; //Add the amount of letters in the word to the char count

            if (charCount > 15)
            {
                incomingWords[i] = "\n" + incomingWords[i];
                charCount = incomingWords[i].Length;
            }
        }
        string finalConvertedText = "";
        for (int i = 0; i < incomingWords.Length; i++)
        {
            finalConvertedText += incomingWords[i];
        }
        mesh.text += finalConvertedText;


    }//End BreakUpString


}
