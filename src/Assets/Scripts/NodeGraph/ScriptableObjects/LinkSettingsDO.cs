/*
 * Editor-creatable asset holding the four highlight colors a link reads through its linkData
 * field.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LinkSettings", menuName = "Links/LinkSettings", order = 1)]
public class LinkSettingsDO : ScriptableObject
{

    public Color defaultHighlight;
    public Color inputHighlight;
    public Color outputHightlight;
    public Color SelectedHighlight;

}
