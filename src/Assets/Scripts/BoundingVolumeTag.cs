/*
 * Lets the user tag the currently selected bounding volume with one of three labels from a
 * dropdown. Start stores the dropdown, its panel and its options in static fields and hides the
 * panel, so ShowTagOptions can be called without an instance once selectedBoundingVolume is set. A
 * change of choice writes the option text into that volume's tag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class BoundingVolumeTag : MonoBehaviour
{
    public Dropdown dropdown;

    public static Dropdown dropdownList;
    public static BoundingVolume selectedBoundingVolume;
    public static GameObject dropdownPanel;
    public static List<Dropdown.OptionData> options;

    private List<string> dropdownOptions = new List<string>{
        "Not specified",
        "Danger",
        "Safe"
    };
    void Start()
    {
        dropdown.onValueChanged.AddListener(delegate
        {
            SetBoundingVolumeTag(dropdown);
        });
        dropdownPanel = this.gameObject;
        this.gameObject.SetActive(false);
        dropdown.ClearOptions();
        dropdown.AddOptions(dropdownOptions);
        dropdownList = dropdown;
        options = dropdown.options;
    }

    public void SetBoundingVolumeTag(Dropdown tag)
    {
        selectedBoundingVolume.tag = options[tag.value].text;
    }

    public static void ShowTagOptions()
    {
        dropdownPanel.SetActive(true);
        // FindIndex yields -1 when the volume's tag matches no option text.
        dropdownList.value = options.FindIndex(i => i.text.Equals(selectedBoundingVolume.tag));

    }

    /// <summary>
    /// Start deactivates this object, so this runs only while the panel is shown, and it closes the
    /// panel on a left click outside any UI element.
    /// </summary>
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                dropdownPanel.SetActive(false);
            }
    }
}
