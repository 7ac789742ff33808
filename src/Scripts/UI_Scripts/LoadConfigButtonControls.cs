/*
 * Colors a config button's text every frame from two flags: selected wins, then hovered, otherwise
 * normal. Clicking passes the button's label to the shared ConfigButtonController, and selecting
 * one clears the selected flag on every other button in that controller's dicConfigButtons.
 */
using NodeGraph;
using UnityEngine;
using UnityEngine.UI;

public class LoadConfigButtonControls : MonoBehaviour
{
    public Color normalColor;
    public Color hoverColor;
    public Color selectedColor;
    public ConfigButtonController configController;

    private bool isHovered = false;
    private bool isSelected = false;

    // Start is called before the first frame update
    void Start()
    {
        configController = FindObjectOfType<ConfigButtonController>();
        
    }

    public void LoadConfig()
    {
        // The visible label text is itself the config name passed on.
        string configName = this.GetComponentInChildren<Text>().text;
        configController.SetConfigToLoad(configName);
    }

    public void ToggleSelectedColor(bool selected)
    {
        isSelected = selected;

        // Clears the flag on every other registered button, even when selected is false.
        foreach (var item in configController.dicConfigButtons)
        {
            if (item.Value != this.gameObject)
            {
                item.Value.GetComponent<LoadConfigButtonControls>().isSelected = false;
            }
        }

    }

    public void ToggleHoverColor(bool hovered)
    {
        isHovered = hovered;
    }

    public void ChangeToHoverColor()
    {
        GetComponentInChildren<Text>().color = hoverColor;
    }

    public void ChangeToNormalColor()
    {
        GetComponentInChildren<Text>().color = normalColor;
    }

    public void ChangeToSelectedColor()
    {
        GetComponentInChildren<Text>().color = selectedColor;
    }

    // Update is called once per frame
    void Update()
    {
        // Selected takes precedence, so a selected button keeps its color while hovered.
        if (isSelected)
        {
            ChangeToSelectedColor();
        }
        else if (!isHovered)
        {
            ChangeToNormalColor();
        }
        else
        {
            ChangeToHoverColor();
        }
    }

}
