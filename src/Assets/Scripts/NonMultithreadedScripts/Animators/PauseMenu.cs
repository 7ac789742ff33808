/*
 * Runs the in-game pause menu. P toggles the menu. A click outside any UI closes the open
 * sub-panel, or the whole menu if none is open. topPanel records which sub-panel is showing. Two
 * dropdowns let the player pick the camera's rotation and movement modes; a chosen index is cast
 * straight to the matching enum on the camera's FPSControls.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class PauseMenu : MonoBehaviour
{
    public GameObject pauseMenuPanel;
    public GameObject baseMenuPanel;
    public GameObject mainMenuPanel;
    public GameObject cameraSettingPanel;
    public GameObject cameraRotationSetting;
    public GameObject cameraMovementSetting;

    private string topPanel = "";

    /// <summary>
    /// The order of these names must match the CamRotType and CamMoveType enum values, because a
    /// dropdown index is cast directly to the enum.
    /// </summary>
    private List<string> camRotType = new List<string>() { "FirstPerson", "FreeRot", "MouseOnly", "Roll" };
    private List<string> camMoveType = new List<string>() { "Transform", "Orthogonal", "MouseOnly"};
    private Dropdown cameraRotationDropdown;
    private Dropdown cameraMovementDropdown;
    private bool opened = false;
    private FPSControls fpsControl;

    void Start()
    {
        pauseMenuPanel.SetActive(false);
        // FPSControls is expected on the parent of the main camera.
        fpsControl = Camera.main.transform.parent.GetComponent<FPSControls>();

        cameraRotationDropdown = cameraRotationSetting.GetComponent<Dropdown>();
        cameraMovementDropdown = cameraMovementSetting.GetComponent<Dropdown>();

        cameraRotationDropdown.onValueChanged.AddListener((a) => SetRotType(cameraRotationDropdown));
        cameraMovementDropdown.onValueChanged.AddListener((a) => SetMoveType(cameraMovementDropdown));

        cameraRotationDropdown.ClearOptions();
        cameraMovementDropdown.ClearOptions();
        cameraRotationDropdown.AddOptions(camRotType);
        cameraMovementDropdown.AddOptions(camMoveType);
        // The dropdowns start at the camera's current modes, read through the same index-to-enum
        // mapping.
        cameraRotationDropdown.value = (int)fpsControl.controlSettings.rotType;
        cameraMovementDropdown.value =( int)fpsControl.controlSettings.moveType;
    }
    void Update()
    {
        // Closing with P also closes any open sub-panel, so the next open shows the base panel.
        if (Input.GetKeyDown(KeyCode.P))
        {
            if (opened)
            {
                CloseMainMenuPanel();
                CloseCameraPanel();
                pauseMenuPanel.SetActive(false);
                opened = false;
            }
            else
            {
                pauseMenuPanel.SetActive(true);
                opened = true;
            }

        }
        else if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
        {
            switch (topPanel)
            {
                case "MainMenu":
                    CloseMainMenuPanel();
                    break;
                case "CameraSetting":
                    CloseCameraPanel();
                    break;
                // With no sub-panel open, a click outside the UI hides the whole menu.
                default:
                    topPanel = "";
                    pauseMenuPanel.SetActive(false);
                    opened = false;
                    break;
            }
        }
    }

    public void ReturnToMain()
    {
        SceneManager.LoadScene("MainMenu");
    }

    public void CloseMainMenuPanel()
    {
        mainMenuPanel.SetActive(false);
        baseMenuPanel.SetActive(true);
        topPanel = "";
    }

    public void CloseCameraPanel()
    {
        cameraSettingPanel.SetActive(false);
        baseMenuPanel.SetActive(true);
        topPanel = "";
    }


    /// <summary>
    /// Opening a sub-panel hides the base panel and records it in topPanel, so the next outside
    /// click closes it.
    /// </summary>
    public void OpenCameraPanel()
    {
        cameraSettingPanel.SetActive(true);
        baseMenuPanel.SetActive(false);
        topPanel = "CameraSetting";
    }
    public void OpenMainMenuPanel()
    {
        mainMenuPanel.SetActive(true);
        baseMenuPanel.SetActive(false);
        topPanel = "MainMenu";
    }


    public void SetRotType(Dropdown i)
    {
        fpsControl.controlSettings.rotType = (CamRotType)i.value;
    }

    public void SetMoveType(Dropdown i)
    {
        fpsControl.controlSettings.moveType = (CamMoveType)i.value;
    }
}
