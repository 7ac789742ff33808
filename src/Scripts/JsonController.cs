/*
 * Saves and loads editor configurations as JSON files under the application's data folder. Start
 * reads node-type definitions from Nodes.json when that file exists and makes sure the Configs
 * folder exists. Saving builds the JSON text by hand: a NodeConfiguration array made from the
 * Controller's created nodes, joined to a LinkConfiguration array made from every object tagged
 * "Link". That text is then written to a new file, written over an existing one, or written to the
 * remembered path for a quick save. currentlyLoadedConfigurationPath ties these together: it
 * starts as "None", is set by a successful save, overwrite or load, and decides whether Ctrl+S
 * writes at once or opens the save panel.
 */
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using NodeGraph;
using System.Collections;
using System;
using System.Text.RegularExpressions;
using Assets.Scripts.NodeGraph.Scripts;

/// <summary>
/// Responsible for the saving and loading behaviour of editor configurations
/// </summary>
public class JsonController : MonoBehaviour
{
        #region UI Members
        public NodeStructs.Composites comps;
        public NodeStructs.Events events;
        public NodeStructs.Tactics tactics;
        public NodeStructs.Primitives prims;
        public NodeStructs nodesStruct;
        public NodeStructs.Links links;
        public NodeStructs.Nodes nodes;
        public NodeGraphMaster nodeMaster;
        public InputField ifConfigName;
        public Text statusMessageText;
        public GameObject overwritePanel;
        public GameObject savePanel;
        public GlobalStatusUpdate globalStatusMessage;
        public Text txtCurrentConfig;
        #endregion

        #region Local Members
        /// <summary>
        /// Holds the path to the initial nodes configuration data
        /// </summary>
        private string nodesDataPath;
        /// <summary>
        /// Holds the path where all configuration files are stored
        /// </summary>
        private string configStoragePath;
        /// <summary>
        /// Local reference to editor controller
        /// </summary>
        private Controller controller;
        /// <summary>
        /// Holds the size that nodes will be expanded to when used in JSON editor
        /// </summary>
        public float nodeExpandSize = 25.0f;
        /// <summary>
        /// QuickSave compares against this exact "None" value to tell that nothing has been saved
        /// or loaded yet.
        /// </summary>
        private string currentlyLoadedConfigurationPath = "None";
        #endregion

        #region Unity Lifecycle
        void Start()
        {
                controller = gameObject.GetComponent<Controller>();
                nodesStruct = new NodeStructs();
                configStoragePath = Application.dataPath + "/JSON/Configs";
                // The assignment sits inside the condition, so nodesDataPath is set whether or not
                // the file exists.
                if (File.Exists(nodesDataPath = Application.dataPath + "/JSON/Nodes.json")) // If file exists, extract data
                {
                        Debug.Log("Nodes Data exists.");
                        ExtractNodeData(nodesDataPath);
                }
                CheckForStoragePath();
        }
        #endregion
        #region JSON Saving / Loading
        public void ExtractNodeData(string path)
        {
                string json = File.ReadAllText(path);
                // The same text is parsed four times, and each structure picks up only the fields
                // it declares, because JsonUtility skips JSON fields that have no matching member.
                comps = JsonUtility.FromJson<NodeStructs.Composites>(json);
                events = JsonUtility.FromJson<NodeStructs.Events>(json);
                tactics = JsonUtility.FromJson<NodeStructs.Tactics>(json);
                prims = JsonUtility.FromJson<NodeStructs.Primitives>(json);            
        }

        public void CheckForStoragePath()
        {
                if (Directory.Exists(configStoragePath))
                {
                        Debug.Log("Storage directory exists.");
                }
                else
                {
                        Directory.CreateDirectory(configStoragePath);
                        Debug.Log("Storage directory NOW exists.");
                }
        }

        public void SaveConfigAs()
        {
                if (gameObject.GetComponent<Controller>().created3dNodes.Count == 0)
                {
                        ChangeStatusMessage("No nodes present. Please create at least 1 node", Color.red);
                }
                else
                {
                        string configName = ifConfigName.text;
                        // Only letters, digits and spaces pass, and an empty name fails.
                        bool correctFormat = CheckNameCharacters(configName);
                        // Hides the local status text before this attempt reports its own result.
                        if (statusMessageText.gameObject)
                        {
                                statusMessageText.gameObject.SetActive(false);
                        }
                        if (!correctFormat)
                        {
                                Debug.Log(configName + " is NOT in correct format");
                                string invalidNameMessage = "Name is not in correct format. \n Name must not contain special characters";
                                ChangeStatusMessage(invalidNameMessage, Color.red);
                        }
                        else if (gameObject.GetComponent<Controller>().created3dNodes.Count == 0)
                        {
                                ChangeStatusMessage("No nodes present. Please create at least 1 node", Color.red);
                        }
                        else
                        {
                                string output = CreateJsonString();
                                string config = ifConfigName.text;
                                CreateFile(config, output);
                                // Runs after CreateFile in both of its outcomes, including the one
                                // where the file already existed and only the overwrite panel was
                                // shown.
                                txtCurrentConfig.text = "Current Config: " + config;
                                globalStatusMessage.SetMessage(config + " has been saved.");
                        }
                }
        }

        public string CreateJsonString()
        { 
                // The node part opens the object with "{" and ends with "],", and the link part
                // closes it. When there are no nodes the node part is empty, which is why every
                // caller checks the node count first.
                return GetExistingNodeData() + GetExistingConnectionsData();
        }

        public void CreateFile(string configName, string jsonText)
        {
                string path = configStoragePath;
                if (!Directory.Exists(path))
                {
                        Directory.CreateDirectory(path);

                }

                // For example, the name "My Tree" becomes Configs/My Tree.json.
                string writePath = Path.Combine(path, configName + ".json");

                Debug.Log("Trying to save " + writePath);
                // An existing file is left untouched here; the overwrite panel is shown and
                // nothing is written.
                if (File.Exists(writePath))
                {
                        string message = "Config name " + configName + " already exists. Do you wish to overwrite?";
                        ChangeStatusMessage(message, Color.red);
                        overwritePanel.SetActive(true);
                }
                else
                {
                        FileStream fs = File.Create(writePath);
                        // GetBytes writes no byte-order mark, because the constructor flag only
                        // affects GetPreamble, so the file holds the plain UTF-8 text.
                        Byte[] data = new UTF8Encoding(true).GetBytes(jsonText);
                        fs.Write(data, 0, data.Length);
                        string message = "File " + configName + " has been successfully saved!";
                        fs.Close();
                        ChangeStatusMessage(message, Color.blue);
                        // The remembered path changes only after an actual write.
                        currentlyLoadedConfigurationPath = writePath;
                        Debug.Log("Current Config is " + currentlyLoadedConfigurationPath);
                }
        }
        #endregion
        #region Overwriting config
        public void OverwriteConfigFile()
        {
                string configName = ifConfigName.text;
                // Uses the name still in the input field, so that name has to be the same one
                // SaveConfigAs checked. With no nodes, the method returns without any message.
                if (gameObject.GetComponent<Controller>().created3dNodes.Count == 0)
                {
                        return;
                } 
                string jsonOutputText = CreateJsonString();
                string path = configStoragePath;
                // When the folder is missing this call only creates it, because the write happens
                // only in the else branch.
                if (!Directory.Exists(path))
                {
                        Directory.CreateDirectory(path);
                }
                else
                {
                        string writePath = Path.Combine(path, configName + ".json");
                        // File.Create truncates the existing file, so the old contents are fully
                        // replaced.
                        FileStream fs = File.Create(writePath);
                        Byte[] data = new UTF8Encoding(true).GetBytes(jsonOutputText);
                        fs.Write(data, 0, data.Length);
                        string message = "File " + configName + " has been successfully overwritten!";
                        fs.Close();
                        ChangeStatusMessage(message, Color.blue);
                        currentlyLoadedConfigurationPath = writePath;
                        Debug.Log("Current Config is " + currentlyLoadedConfigurationPath);
                }
                // The local status text is hidden after about three seconds, while the global
                // message shows the result separately.
                StartCoroutine(TurnOffStatusMessage());
                globalStatusMessage.SetMessage(configName + " has been overwritten.");
        }

        public void CancelOverwrite()
        {
                // Clearing the field means the next save attempt starts with no name.
                ifConfigName.text = "";
                string diagMessage = "Overwrite cancelled.";
                ChangeStatusMessage(diagMessage, Color.blue);
                StartCoroutine(TurnOffStatusMessage());
        }
        #endregion
        #region Data Extraction


        public string GetExistingNodeData()
        {
                ArrayList nodeArrayList = new ArrayList();
                // Each node is serialized with JsonUtility separately, and the surrounding array
                // syntax is added as plain text.
                string nodeOutputData = "{" + Environment.NewLine + "\"NodeConfiguration\" : [";
                if (gameObject.GetComponent<Controller>().created3dNodes.Count > 0)
                {
                        foreach (GameObject node in gameObject.GetComponent<Controller>().created3dNodes)
                        {
                                NodeStructs.NodeConfiguration nodeConfiguration = new NodeStructs.NodeConfiguration();
                                NodeData nodeData = node.GetComponent<NodeData>();
                                nodeConfiguration.nodeName = nodeData.localNodeData.nodeName;
                                nodeConfiguration.nodeGameObjectName = node.name;
                                nodeConfiguration.nodeTag = nodeData.localNodeData.nodeTag;
                                // Stored as text, for example "(1.00000, 2.50000, 0.00000)",
                                // rather than as numeric fields.
                                nodeConfiguration.nodePosition = node.transform.position.ToString("F5");
                                string nodeJsonText = JsonUtility.ToJson(nodeConfiguration);
                                nodeArrayList.Add(nodeJsonText);
                        }
                        foreach (string node in nodeArrayList)
                        {
                                nodeOutputData += node + ',' + Environment.NewLine;
                        }
                        // Removes the separator after the last entry; for example "[{a},\n{b},\n"
                        // becomes "[{a},\n{b}\n". Commas inside the positions come earlier, so the
                        // last comma is always the appended one. The trailing "]," lets the link
                        // part follow.
                        int i = nodeOutputData.LastIndexOf(',');
                        nodeOutputData = nodeOutputData.Remove(i, 1);
                        nodeOutputData += "],";                 
                }
                else
                {
                        return "";
                }
                
               return nodeOutputData;
        }

        public string GetExistingConnectionsData()
        {
                string connectionsOutputData = Environment.NewLine + "\"LinkConfiguration\" : [";
                var linkArrayList = new ArrayList();

                // Unity returns only active objects with this tag, and it searches the whole
                // scene.
                GameObject[] links = GameObject.FindGameObjectsWithTag("Link");
                if (links.Length > 0)
                {
                        foreach (var link in links)
                        {
                                // Each link records its end nodes by game object name, which is
                                // the same name written as nodeGameObjectName.
                                var linkConfig = new NodeStructs.LinkConfiguration()
                                {
                                        connectionStart = link.GetComponent<Node_Link>().startNode.gameObject.name,
                                        connectionEnd = link.GetComponent<Node_Link>().endNode.gameObject.name,
                                        linkName = link.name
                                };               
                                string linkJSONText = JsonUtility.ToJson(linkConfig);
                                linkArrayList.Add(linkJSONText);
                        }
                        foreach (string link in linkArrayList)
                        {
                                connectionsOutputData += link + ',' + Environment.NewLine;
                        }
                        int i = connectionsOutputData.LastIndexOf(',');
                        // With no links, nothing is removed and the array is written as "[]".
                        connectionsOutputData = connectionsOutputData.Remove(i, 1);
                }
                // Closes the link array and also the object opened in GetExistingNodeData.
                connectionsOutputData += "]" + Environment.NewLine + "}" + Environment.NewLine;

                return connectionsOutputData;
        }
        #endregion
        #region QuickSave

        public void QuickSave()
        {
                Debug.Log("Current Config is " + currentlyLoadedConfigurationPath);
                // "None" means there has been no save or load yet, so the save panel is opened to
                // get a name.
                if (currentlyLoadedConfigurationPath == "None")
                {
                        savePanel.SetActive(true);
                        return;
                }
                else if (gameObject.GetComponent<Controller>().created3dNodes.Count == 0)
                {
                        return;
                }
                
                        string fileoutput = CreateJsonString();
                        Debug.Log("String to quick save: " + fileoutput);
                        // Replaces the remembered file without asking, unlike SaveConfigAs.
                        FileStream fs = File.Create(currentlyLoadedConfigurationPath);
                        Byte[] data = new UTF8Encoding(true).GetBytes(fileoutput);
                        fs.Write(data, 0, data.Length);
                        fs.Close();
                        globalStatusMessage.SetMessage("Config has been saved.");


        }

        #endregion
        #region Loading
        public void LoadConfig(string configName)
        {
                // configName is given without its extension; ".json" is added here.
                var path = Path.Combine(configStoragePath, configName + ".json");
                currentlyLoadedConfigurationPath = path;
                string json = File.ReadAllText(path);
                // The current scene nodes are cleared before the loaded ones are created.
                if (controller.created3dNodes.Count > 0)
                {
                        controller.ClearAll();
                }
                Debug.Log("Sending Config Node and link data");
                // Extract node and link data from Json
                gameObject.GetComponent<ConfigInstantation>().nodes = JsonUtility.FromJson<NodeStructs.Nodes>(json);
                // Nodes and links are read from the same text, and both must be assigned before
                // InstantiateConfigObjects runs.
                gameObject.GetComponent<ConfigInstantation>().links = JsonUtility.FromJson<NodeStructs.Links>(json);
                
                gameObject.GetComponent<ConfigInstantation>().InstantiateConfigObjects();
                txtCurrentConfig.text = "Current Config: " + configName;

        }
        #endregion
        #region UI Changes
        IEnumerator TurnOffStatusMessage()
        {
                // Three one-second waits give the same three-second delay that GlobalStatusUpdate
                // uses.
                for (int i = 0; i < 3; i++)
                {
                        yield return new WaitForSeconds(1);
                }
                statusMessageText.gameObject.SetActive(false);
        }
        public bool CheckNameCharacters(string name)
        {
                bool isCorrectFormat = false;
                // For example, "Tree 2" matches, while "tree_2" and "" do not.
                Regex rx = new Regex(@"^[a-zA-Z0-9 ]+$"); // regex for upper, lower case and numbers
                if (rx.IsMatch(name))
                {
                        isCorrectFormat = true;
                        Debug.Log(name + " is in correct format");
                }
                return isCorrectFormat;
        }
        public void ChangeStatusMessage(string message, Color color)
        {
                // Reactivated here because SaveConfigAs and TurnOffStatusMessage both hide it.
                statusMessageText.gameObject.SetActive(true);
                statusMessageText.text = message;
                statusMessageText.color = color;
        }

        public string FormatJsonString(string jsonString)
        {                                  
                // The lookbehind splits just after every '{', ',' and '}' and keeps those
                // characters; {"a":1,"b":2} gives "{", "\"a\":1,", "\"b\":2}" and a trailing "".
                string[] jsonArray = Regex.Split(jsonString, @"(?<=[{,}])"); // splits json object into arrays of strings {}, containing individual jsonstrings
                string prettifiedJson = "";  

                foreach(string jsonItem in jsonArray) // Loops through each json array object, adds it to the string and inserts a new line after each object
                {
                        prettifiedJson += jsonItem + "\n";
                }
                // The text now ends with "}\n\n", so the insert puts a newline before that final
                // brace; after trimming, the example reads {, "a":1, and "b":2 on their own lines,
                // with } on the last. An empty input makes the index negative, and Insert throws.
                prettifiedJson = prettifiedJson.Insert(prettifiedJson.Length - 3, "\n");
                prettifiedJson = prettifiedJson.TrimEnd('\n');
                return prettifiedJson;
        }
        #endregion

        // Update is called once per frame
        void Update()
        {
                // GetKey stays true on every frame while the keys are held, so holding Ctrl+S runs
                // QuickSave, and its file write, once per frame.
                if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.S))
                {
                        QuickSave();
                }                
        }
}
