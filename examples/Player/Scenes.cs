// The scenes, built in code as the saved scenes would hold them: objects, components, the fields the
// inspector sets, prefab templates, settings assets, layers, tags and the UI events wired to the scripts.
using System.Collections.Generic;
using JobMovement;
using NearestNeighbor;
using NodeGraph;
using Pathfinding;
using PointCloud;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static RoboticsPlayer.Build;

namespace RoboticsPlayer
{
    /// <summary>
    /// Each builder is a parameterless static method handed to Engine.RegisterScene under the name
    /// used by Player.Load and by SceneLoader lists.
    /// </summary>
    static class Scenes
    {
        /// <summary>
        /// Indices from 8 up, the first user layers in Unity; BlankToLoad names them, and Go,
        /// Building and the Volume prefab place objects on them.
        /// </summary>
        public const int AgentColliderLayer = 8, StaticLayer = 9, FloorLayer = 10, VolumeLayer = 11;

        /// <summary>
        /// These strings must match the names given to Load and to SceneLoader.scenes, such as
        /// "Sensors".
        /// </summary>
        public static void Register()
        {
            Engine.RegisterScene("MainMenu", MainMenu);
            Engine.RegisterScene("BlankToLoad", BlankToLoad);
            Engine.RegisterScene("Sensors", Sensors);
            Engine.RegisterScene("NodeGraph", NodeGraph);
            Engine.RegisterScene("Samples", Samples);
        }

        /// <summary>
        /// The MainCamera tag is what lets Camera.main find this camera, which the Player's where
        /// command relies on.
        /// </summary>
        static Camera MainCamera(Transform parent = null, Vector3 position = default)
        {
            var go = Go("Main Camera", parent, position);
            go.tag = "MainCamera";
            return go.Add<Camera>();
        }

        /// <summary>
        /// The start menu: an agent-count slider and field, origin fields, a Start button and a
        /// hidden loading panel, all wired to one MainMenu component.
        /// </summary>
        static void MainMenu()
        {
            MainCamera();
            Go("EventSystem").Add<EventSystem>();
            var canvas = Ui("Canvas", null).transform;
            var menuGo = Ui("MainMenu", canvas);
            var menu = menuGo.Add<MainMenu>();

            menu.agentCountPanel = Ui("pnlAgentCount", menuGo.transform);
            var panel = menu.agentCountPanel.transform;
            menu.agentCountText = Label("txtAgentCount", panel, "Number of agents").gameObject;
            // Whole numbers from 1 to 100, so the slider yields an integer agent count.
            menu.slider = Ui("sldAgentCount", panel).Add<Slider>(s =>
            {
                s.minValue = 1;
                s.maxValue = 100;
                s.wholeNumbers = true;
            });
            // OnSlider is wired with the slider itself as its argument.
            Wire(menu.slider.onValueChanged, menu, "OnSlider", menu.slider);
            menu.countField = Input("inpAgentCount", panel);
            // A Player "type inpAgentCount 20" raises this onEndEdit and so calls OnTextEnter.
            Wire(menu.countField.onEndEdit, menu, "OnTextEnter");
            // The three origin fields start with preset text values.
            menu.originFields = new MainMenu.LLInputFields
            {
                latField = Input("inpLatitude", menuGo.transform, "40.4237"),
                longField = Input("inpLongitude", menuGo.transform, "-86.9212"),
                altField = Input("inpAltitude", menuGo.transform, "187")
            };
            // A Player can click this by its label, "click Start", through Find's label fallback.
            Button("btnStart", menuGo.transform, "Start", menu, "OnStart");
            // Built inactive, so Find cannot reach it or its label until something activates it.
            menu.LoadPanel = Ui("pnlLoading", canvas, false);
            Label("txtLoading", menu.LoadPanel.transform, "Loading...");
        }

        // the simulation
        static void BlankToLoad()
        {
            // GetMask resolves layer names, so the layers must be named before the masks below are
            // computed.
            Engine.SetLayer(AgentColliderLayer, "AgentCollider");
            Engine.SetLayer(StaticLayer, "StaticBG");
            Engine.SetLayer(FloorLayer, "Floor");
            Engine.SetLayer(VolumeLayer, "BoundingVolume");
            // StaticBG only: the octree, neighbour and steering settings share this mask, while
            // the JPS mask also includes Floor.
            int obstacles = LayerMask.GetMask("StaticBG");

            // One settings object serves both the agent's PathMovement and the MovementManager, so
            // both read the same values.
            var moveSettings = Engine.Asset<MovementUserSettingsSO>(m =>
            {
                m.maxSpeed = 8;
                m.accSpeed = 2;
                m.executionPriority = 0;
            });
            var pathData = Engine.Asset<PathMovementDataSO>(p =>
            {
                p.pointDistThreshold = 1;
                p.pathTimeout = 5;
            });
            var jpsData = Engine.Asset<JPSDataSO>(j =>
            {
                j.priority = 4;
                j.cycleCount = 4;
                j.pathFailThreshold = 400;
                j.Ray_Dist = 4;
                j.Layer_Mask = LayerMask.GetMask("StaticBG", "Floor");
            });
            var octreeData = Engine.Asset<OctreeExploreDataSO>(o =>
            {
                o.executionPriority = 1;
                o.maxLayers = 4;
                o.explorationLayer = 3;
                o.numPoints = 32;
                o.mask = obstacles;
            });
            var neighborData = Engine.Asset<NeighborData>(n =>
            {
                // priority is set by name through Set, not by assignment.
                Set(n, "priority", 2f);
                n.timeToWait = 0.1f;
                n.layerMask = obstacles;
            });
            var camSettings = Engine.Asset<CamRenderSettingsSO>(c =>
            {
                c.rows = 4;
                c.columns = 5;
                c.rt = new RenderTexture(640, 360, 24, RenderTextureFormat.ARGB32);
                c.rt.Create();
            });
            // The three curves are assigned one shared AnimationCurve instance, so a change to any
            // of them changes all three.
            var linear = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            var controls = Engine.Asset<CameraControlData>(c =>
            {
                c.collisionRadius = 1;
                c.accCurve = c.panCurve = c.scrollCurve = linear;
                c.accSpeed = new Vector2(0.05f, 0.1f);
                c.panSpeed = new Vector2(0.5f, 1);
                c.scrollSpeed = new Vector2(0.5f, 1);
                c.maxMoveSpeed = 0.5f;
                c.dragAmount = 0.1f;
                c.mouseDistanceScale = 10;
                c.sensitivity = new Vector2(0.05f, 0.05f);
                c.trackballMod = 1;
                c.rotType = CamRotType.MouseOnly;
                c.moveType = CamMoveType.Transform;
            });

            // prefabs
            var agent = Engine.Prefab("Agent");
            agent.Add<AgentIdComponent>();
            agent.Add<PathMovement>(p =>
            {
                p.pathData = pathData;
                p.moveData = moveSettings;
            });
            agent.Add<TaskComponent>();
            // The same octreeData goes to OctreeExploreManager below.
            agent.Add<OctreeExploreComponent>(o => o.data = octreeData);
            agent.Add<NeighborComComponent>();
            agent.Add<SteeringComponent>(s =>
            {
                // The steering mask holds only StaticBG, so the Body colliders of other agents, on
                // AgentColliderLayer, are not in it.
                s.collisionMask = obstacles;
                s.checkRange = 3;
            });
            agent.Add<RaycastLidarComponent>();
            agent.Add<CamSetup>(c => c.data = camSettings);
            agent.Add<LineRenderer>();
            // Body sits on AgentColliderLayer, apart from the static obstacles.
            var body = Go("Body", agent.transform, layer: AgentColliderLayer);
            body.Add<BoxCollider>();
            body.Add<MeshRenderer>();
            // An untagged per-agent camera, so Camera.main stays on the camera rig.
            Go("Camera", agent.transform).Add<Camera>();

            // Passed to AgentSpawn with the agent prefab.
            var managers = Engine.Prefab("Managers");
            managers.Add<ManagerManager>(m => m.GCDelay = 5);
            managers.Add<MovementManager>(m => m.data = moveSettings);
            managers.Add<PathFinderManager>(p =>
            {
                // The priorities across these settings are distinct values from 0 to 6: movement
                // 0, octree 1, neighbours 2, lidar 3, JPS 4, path finder 5, tasks 6.
                p.executionPriority = 5;
                // A float copied when the scene is built, so later edits to pathData do not reach
                // this manager.
                p.pointDistThreshold = pathData.pointDistThreshold;
            });
            managers.Add<JPSComponentManager>(j => j.data = jpsData);
            managers.Add<OctreeExploreManager>(o => o.data = octreeData);
            managers.Add<NeighborManager>(n => n.data = neighborData);
            managers.Add<RaycastLidarManager>(r =>
            {
                r.executionPriority = 3;
                r.raysPerCaster = 36;
            });
            managers.Add<TaskManager>(t => Set(t, "priority", 6f));
            managers.Add<NancyFramework>();

            // On VolumeLayer; MouseInputManager receives it as VolumeObject.
            var volume = Engine.Prefab("Volume");
            volume.layer = VolumeLayer;
            volume.Add<BoundingVolume>();
            volume.Add<BoxCollider>();
            volume.Add<MeshRenderer>();

            // A UI prefab; its label child is named "Text", so Show reports that label under the
            // instance's own name.
            var menuAgent = Engine.Prefab("MenuAgent", typeof(RectTransform));
            menuAgent.Add<Image>();
            menuAgent.Add<Button>();
            menuAgent.Add<MenuAgentSelect>();
            Label("Text", menuAgent.transform);

            var taskGroup = Engine.Prefab("TaskGroup", typeof(RectTransform));
            taskGroup.Add<Image>();
            taskGroup.Add<Button>();
            var taskList = taskGroup.Add<IndividualAgentTaskList>();
            Label("Text", taskGroup.transform);
            // The Select button calls SelectList on this prefab's own IndividualAgentTaskList.
            Button("btnSelect", taskGroup.transform, "Select", taskList, "SelectList");

            // the world
            Go("Floor", null, new Vector3(0, -0.5f, 0), layer: FloorLayer).Add<BoxCollider>(b => b.size = new Vector3(200, 1, 200));
            // Each building is centred at half its height: the Wall at y 4 with height 8 spans 0
            // to 8, so every block stands on the floor.
            Building("Wall", new Vector3(0, 4, 0), new Vector3(12, 8, 2));
            Building("Tower", new Vector3(-9, 5, 8), new Vector3(4, 10, 4));
            Building("Block", new Vector3(9, 3, -8), new Vector3(4, 6, 4));
            Go("OctreeHead", null, new Vector3(0, 16, 0)).Add<OctreeHead>(h => h.scale = 32);
            // In front of the Wall, whose depth of 2 spans z -1 to 1.
            var spawn = Go("SpawnPoint", null, new Vector3(0, 2, -12));
            Go("AgentSpawn").Add<AgentSpawn>(a =>
            {
                a.agent = agent;
                a.managers = managers;
                a.spawnLocation = spawn;
            });

            // The rig carries the physics body and collider, and the tagged main camera is its
            // child, so the camera moves with it.
            var rig = Go("CameraRig", null, new Vector3(0, 8, -30));
            rig.Add<Rigidbody>();
            rig.Add<SphereCollider>();
            rig.Add<FPSControls>(f => f.controlSettings = controls);
            MainCamera(rig.transform);

            Go("EventSystem").Add<EventSystem>();
            var canvas = Ui("Canvas", null).transform;
            Go("FPSDisplay", canvas).Add<FPSDisplay>();
            // A 320 x 180 texture, separate from the 640 x 360 one in camSettings.
            Go("CamManager").Add<CamManager>(c =>
            {
                c.agentsPerFrame = 2;
                c.rt = new RenderTexture(320, 180, 24, RenderTextureFormat.ARGB32);
                c.rt.Create();
            });

            // selection: agent lists and texts, volumes and their tags
            var lists = Ui("pnlAgentList", canvas).transform;
            // Each header returns its list component, which the buttons and AgentToRenderers below
            // refer to.
            var allAgents = ListHeader<AllAgentList>("btnAllAgents", lists, "All agents");
            var customGroup = ListHeader<CustomGroupList>("btnCustomGroup", lists, "Custom group");
            var byJob = ListHeader<AgentJobList>("btnAgentsByJob", lists, "Agents by task");
            // These sit on the canvas, outside the list panel, and call SelectList on the header
            // lists.
            Button("btnSelectAll", canvas, "Select all", allAgents, "SelectList");
            Button("btnSelectGroup", canvas, "Select group", customGroup, "SelectList");
            Go("AgentToRenderers").Add<AgentToRenderers>(a =>
            {
                a.droneMat = Material();
                a.highlightMat = Material();
                a.menuAgent = menuAgent;
                a.agentsByJobList = byJob.gameObject;
                a.customList = customGroup.gameObject;
                a.taskGroup = taskGroup;
                a.data = jpsData;
            });
            Go("MouseInputManager").Add<MouseInputManager>(m =>
            {
                // Both labels sit directly under the canvas, so Show prints them as "text
                // txtAgentPosition: ..." and so on.
                m.agentPositionText = Label("txtAgentPosition", canvas);
                m.agentVelocityText = Label("txtAgentVelocity", canvas);
                m.VolumeObject = volume;
            });
            var tagPanel = Ui("pnlVolumeTag", canvas);
            tagPanel.Add<BoundingVolumeTag>(t => t.dropdown = Dropdown("ddVolumeTag", tagPanel.transform));

            // menus
            var side = Ui("pnlSideMenu", canvas).Add<SideMenu>();
            // OpenCloseSideBar is wired with the argument "Agents".
            Button("btnSideMenu", side.transform, "Agents", side, "OpenCloseSideBar", "Agents");
            var pause = Ui("PauseMenu", canvas).Add<PauseMenu>();
            var pausePanel = Ui("pnlPause", pause.transform);
            // Only the base panel starts active; the main-menu and camera panels are reached
            // through its buttons.
            var basePanel = Ui("pnlPauseBase", pausePanel.transform);
            var mainPanel = Ui("pnlPauseMainMenu", pausePanel.transform, false);
            var cameraPanel = Ui("pnlCameraSettings", pausePanel.transform, false);
            pause.pauseMenuPanel = pausePanel;
            pause.baseMenuPanel = basePanel;
            pause.mainMenuPanel = mainPanel;
            pause.cameraSettingPanel = cameraPanel;
            // The component receives the dropdowns' GameObjects, not the Dropdown components.
            pause.cameraRotationSetting = Dropdown("ddCameraRotation", cameraPanel.transform).gameObject;
            pause.cameraMovementSetting = Dropdown("ddCameraMovement", cameraPanel.transform).gameObject;
            Button("btnCameraSettings", basePanel.transform, "Camera", pause, "OpenCameraPanel");
            Button("btnMainMenu", basePanel.transform, "Main menu", pause, "OpenMainMenuPanel");
            Button("btnCloseCamera", cameraPanel.transform, "Back", pause, "CloseCameraPanel");
            // Until pnlPauseMainMenu is shown, Find cannot reach these buttons, by name or by
            // label.
            Button("btnReturn", mainPanel.transform, "Return to main menu", pause, "ReturnToMain");
            Button("btnStay", mainPanel.transform, "Stay", pause, "CloseMainMenuPanel");

            var loading = Ui("pnlLoading", canvas, false);
            // "Sensors" must match its name in Register; this is how the sensor scene joins the
            // simulation.
            Go("SceneLoader").Add<SceneLoader>(s =>
            {
                s.LoadPanel = loading;
                s.scenes = new List<string> { "Sensors" };
            });
        }

        /// <summary>
        /// Static geometry on StaticBG, so it falls inside the obstacle masks above.
        /// </summary>
        static void Building(string name, Vector3 position, Vector3 size)
        {
            var go = Go(name, null, position, layer: StaticLayer);
            go.Add<BoxCollider>(b => b.size = size);
            go.Add<MeshRenderer>();
        }

        /// <summary>
        /// A clickable header with an image, a button and a "Text" label, returning the list
        /// component added last.
        /// </summary>
        static T ListHeader<T>(string name, Transform parent, string label) where T : MonoBehaviour
        {
            var go = Ui(name, parent);
            go.Add<Image>();
            go.Add<Button>();
            Label("Text", go.transform, label);
            return go.Add<T>();
        }

        // loaded additively by the simulation's SceneLoader: the camera-rig lidar and the point clouds
        static void Sensors()
        {
            // The lidar camera prefab starts with its Camera disabled.
            var lidarCamera = Engine.Prefab("LidarCamera");
            lidarCamera.Add<Camera>(c => c.enabled = false);
            // A single lidar settings object shared by the visualiser and the capture component
            // below.
            var lidarData = Engine.Asset<LidarDataSO>(d =>
            {
                d.renderTextureRes = new Vector2Int(0, 64);
                d.displayLidar = true;
                d.maxDistance = 100;
                d.numCameras = 4;
                d.depthShader = Engine.Asset<Shader>();
                d.posShader = Engine.Asset<Shader>();
                d.noiseTex = new Texture2D(4, 4);
                d.distanceCalculator = Engine.Asset<ComputeShader>();
                d.lidarRenderMaterial = Material();
                d.camPrefab = lidarCamera;
            });
            Go("LidarVisualizer").Add<LidarVisualizer>(v => v.lidarData = lidarData);
            var rig = Go("LidarRig", null, new Vector3(0, 6, -20));
            rig.Add<SensorBus>();
            // reshRateHz and debugLog are set on the capture component of the rig.
            rig.Add<CaptureLidar>(c =>
            {
                c.lidarData = lidarData;
                c.reshRateHz = 2;
                c.debugLog = true;
            });
            var clouds = Go("PointClouds");
            // One compute shader is shared by both point-cloud managers, each of which gets its
            // own render material.
            var clearShader = Engine.Asset<ComputeShader>();
            // clearShader is set by name through Set.
            clouds.Add<PointCloudManager_PerFrame>(p => { p.RenderMat = Material(); Set(p, "clearShader", clearShader); });
            clouds.Add<PointCloudManager_Persistent>(p => { p.RenderMat = Material(); Set(p, "clearShader", clearShader); });
        }

        // the node-graph editor
        static void NodeGraph()
        {
            var linkSettings = Engine.Asset<LinkSettingsDO>(l =>
            {
                l.defaultHighlight = Color.white;
                l.inputHighlight = Color.green;
                l.outputHightlight = Color.blue;
                l.SelectedHighlight = Color.red;
            });

            // A node is a body with a child selector below and a parent selector above; its
            // children's names are what paths like "Node-Sequence-3/ChildSelector" address.
            var node = Engine.Prefab("Node");
            var nodeData = node.Add<NodeData>();
            node.Add<Graph_Node_Game>();
            // Height 1 spans y -0.5 to 0.5; each selector, 0.4 high at y ±0.7, spans 0.5 to 0.9,
            // so the parts touch without overlapping.
            NodePart<NodeBody>("Body", node.transform, Vector3.zero, new Vector3(2, 1, 0.2f));
            NodePart<ChildSelectorInteractions>("ChildSelector", node.transform, new Vector3(0, -0.7f, 0), new Vector3(1.6f, 0.4f, 0.2f));
            NodePart<ParentSelectorInteractions>("ParentSelector", node.transform, new Vector3(0, 0.7f, 0), new Vector3(1.6f, 0.4f, 0.2f));
            // At z -0.2, in front of the 0.2-deep body (z -0.1 to 0.1) as seen from a camera at z
            // -20.
            nodeData.tagText = NodeText("TagText", node.transform, new Vector3(0, 0.25f, -0.2f));
            nodeData.descriptorText = NodeText("DescriptorText", node.transform, new Vector3(0, -0.15f, -0.2f));

            // Tagged "Link"; the same prefab goes to NodeGraphMaster and ConfigInstantation.
            var link = Engine.Prefab("Link");
            link.tag = "Link";
            link.Add<Rigidbody>();
            link.Add<LineRenderer>(l =>
            {
                l.positionCount = 20;
                // The 0.2 width is set both through widthMultiplier and through the start and end
                // widths.
                l.widthMultiplier = l.startWidth = l.endWidth = 0.2f;
            });
            link.Add<Node_Link>(n =>
            {
                n.linkData = linkSettings;
                n.mouseScaleAmount = 1.2f;
                n.scaleTime = 0.1f;
            });

            var marquee = Engine.Prefab("MarqueeSelectGO");
            marquee.Add<MeshRenderer>();
            // A 2-unit trigger box around the marquee object.
            marquee.Add<BoxCollider>(b =>
            {
                b.size = new Vector3(2, 2, 2);
                b.isTrigger = true;
            });
            marquee.Add<MarqueeSelect>();
            marquee.Add<MarqueeObject>();

            // A catalog entry: Show skips its btnArrow text, and Named climbs past btnName, so an
            // entry reports under its own name.
            var listNode = Engine.Prefab("ListNode", typeof(RectTransform));
            var listFunctions = listNode.Add<ListNodeFunctions>(l => l.hoverColor = Color.blue);
            listNode.Add<LayoutElement>(l => l.preferredHeight = 30);
            var arrow = Button("btnArrow", listNode.transform, ">");
            var arrowControls = arrow.gameObject.Add<ArrowControls>(a =>
            {
                a.rightArrow = Engine.Asset<Sprite>();
                a.downArrow = Engine.Asset<Sprite>();
            });
            // btnName is given the arrow button itself.
            arrowControls.btnName = arrow;
            Wire(arrow.onClick, arrowControls, "OnClick");
            Button("btnName", listNode.transform, "", listFunctions, "Create3dNode");
            listFunctions.arrowButton = arrow.gameObject;
            listFunctions.childrenPanel = Ui("pnlChildren", listNode.transform, false);
            // The same node prefab also goes to ConfigInstantation and UndoController.
            listFunctions.ThreeDNodePrefab = node;

            var searchResult = Engine.Prefab("SearchResult", typeof(RectTransform));
            searchResult.Add<Image>();
            var resultButton = searchResult.Add<Button>();
            Label("Text", searchResult.transform);
            var resultFunctions = searchResult.Add<SearchResultFunctions>(s =>
            {
                s.hoverColor = Color.blue;
                s.normalColor = Color.black;
            });
            // Clicking a search result calls FindListNode.
            Wire(resultButton.onClick, resultFunctions, "FindListNode");

            var metaPoint = Engine.Prefab("MetaDataPoint", typeof(RectTransform));
            metaPoint.Add<LayoutElement>(l => l.preferredHeight = 25);
            Label("Title", metaPoint.transform);
            // Each metadata row has Title and Value labels 25 units high.
            Label("Value", metaPoint.transform);

            var configButton = Engine.Prefab("ConfigButton", typeof(RectTransform));
            var loadControls = configButton.Add<LoadConfigButtonControls>(l =>
            {
                l.normalColor = Color.black;
                l.hoverColor = Color.blue;
                l.selectedColor = Color.red;
            });
            var configButtonComp = configButton.Add<Button>();
            // A click on a config button reaches two listeners: LoadConfig and ToggleSelectedColor
            // with true.
            Wire(configButtonComp.onClick, loadControls, "LoadConfig");
            Wire(configButtonComp.onClick, loadControls, "ToggleSelectedColor", true);
            Label("Text", configButton.transform);
            // ToggleHoverColor is hooked to pointer events with the arguments true and false; the
            // Player's hover and leave commands raise those events.
            OnPointer(configButton, loadControls, "ToggleHoverColor", true, false);

            // the graph
            var cam = MainCamera(null, new Vector3(0, 0, -20));
            cam.orthographic = true;
            // orthographicSize is half the view height, so 10 shows 20 world units vertically.
            cam.orthographicSize = 10;
            cam.gameObject.Add<GraphMouseMove>(g =>
            {
                g.panSpeed = 0.0023f; // the view follows a drag about as far as the pointer moves
                g.scrollSpeed = 10;
                // minZoom is 5.
                g.minZoom = 5;
            });
            Go("EventSystem").Add<EventSystem>();
            var nodeManager = Go("NodeManager");
            // The same NodeManager object is passed to ConfigInstantation below.
            var master = nodeManager.Add<NodeGraphMaster>(m => m.linkPrefab = link);
            Go("MouseOverMaster").Add<MouseOverMaster>(m => m.spawnPrefab = marquee);

            var dataController = Go("DataController");
            var controller = dataController.Add<Controller>();
            var json = dataController.Add<JsonController>();
            dataController.Add<ConfigInstantation>(c =>
            {
                c.nodePrefab = node;
                c.linkPrefab = link;
                c.nodeManager = nodeManager;
            });
            dataController.Add<UndoController>(u => u.ThreeDNodePrefab = node);
            dataController.Add<MaterialChange>(m =>
            {
                // Two parallel arrays of three materials each for nodes, plus a pair of materials
                // for links.
                m.orginalMaterials = new[] { Material(), Material(), Material() };
                m.selectedMaterials = new[] { Material(), Material(), Material() };
                m.orginalLinkMaterial = Material();
                m.highlightedLinkMaterial = Material();
            });
            var execute = dataController.Add<ExecuteNodeGraph>();

            var multiSelect = Go("MultiSelect");
            // The gizmo and MultiSelect refer to each other below, and controller.moveParentObject
            // points at MultiSelect as well.
            var gizmo = Go("MoveGizmo", null, new Vector3(0, 0, -1), false);
            gizmo.Add<BoxCollider>();
            gizmo.Add<MeshRenderer>();
            gizmo.Add<MoveGizmo>(g =>
            {
                g.controller = controller;
                g.mulstiselectParent = multiSelect;
            });
            multiSelect.Add<MultiSelectActions>(m => m.moveGizmo = gizmo);

            // the editor's UI
            var canvas = Ui("Canvas", null).transform;
            var createPanel = Ui("pnlCreate", canvas, true, new Vector3(960, 540, 0));
            // The controller is told when the pointer enters or leaves the create panel; the
            // viewport below does the same with OverIndenturedList.
            OnPointer(createPanel, controller, "OverNodePanel", true, false);
            var catalog = createPanel.Add<CreateIndenturedList>(c => c.buttonPrefab = listNode);
            // Search receives the catalog so its results can refer back to the list.
            var search = createPanel.Add<Search>(s =>
            {
                s.searchResultPrefab = searchResult;
                s.indenturedList = catalog;
            });
            search.ifSearchField = Input("inpSearch", createPanel.transform, "Search");
            // Search runs both when the field's editing ends (for example the Player's "type
            // inpSearch ...") and when btnSearch is clicked.
            Wire(search.ifSearchField.onEndEdit, search, "SearchWithText");
            Button("btnSearch", createPanel.transform, "Search", search, "SearchWithText");
            search.pnlSearchResults = Ui("pnlSearchResults", createPanel.transform, false);
            var viewport = Ui("Viewport", createPanel.transform);
            ((RectTransform)viewport.transform).sizeDelta = new Vector2(300, 400);
            OnPointer(viewport, controller, "OverIndenturedList", true, false);
            catalog.contentPanel = Ui("pnlContent", viewport.transform);
            ((RectTransform)catalog.contentPanel.transform).sizeDelta = new Vector2(300, 400);
            catalog.contentPanel.Add<CatalogLayout>();

            controller.nodeCreatePanel = createPanel;
            controller.moveParentObject = multiSelect;
            controller.nodeMaster = master;
            // The texture is named "ScrollIcon", which is what Show's cursor line prints when it
            // is the cursor texture.
            controller.scrollIcon = new Texture2D(16, 16) { name = "ScrollIcon" };
            var metaPanel = Ui("pnlMetaData", canvas, false);
            metaPanel.Add<MetaDataDisplayController>(m =>
            {
                m.pointParentPnl = metaPanel.transform;
                m.metaDataPointPrefab = metaPoint;
            });
            controller.metaDataPanel = metaPanel;
            Button("btnClearAll", canvas, "Clear all", controller, "ClearAll");
            Button("btnDetails", canvas, "Details", controller, "ToggleDetailsPanel");
            Button("btnDepthFirst", canvas, "Execute depth first", execute, "DepthFirstExecution");
            Button("btnBreadthFirst", canvas, "Execute breadth first", execute, "BreadthFirstExecution");

            // Hidden until the btnSave toggle opens it.
            var savePanel = Ui("pnlSave", canvas, false);
            json.nodeMaster = master;
            json.savePanel = savePanel;
            json.ifConfigName = Input("inpConfigName", savePanel.transform, "Config name");
            json.statusMessageText = Label("txtStatus", savePanel.transform, "", false);
            Button("btnSaveAs", savePanel.transform, "Save", json, "SaveConfigAs");
            json.overwritePanel = Ui("pnlOverwrite", canvas, false);
            // Both overwrite buttons also hide the overwrite panel through SetActive(false),
            // besides calling their own JsonController method.
            foreach (var button in new[] { Button("btnOverwrite", json.overwritePanel.transform, "Overwrite", json, "OverwriteConfigFile"),
                Button("btnCancelOverwrite", json.overwritePanel.transform, "Cancel", json, "CancelOverwrite") })
                Wire(button.onClick, json.overwritePanel, "SetActive", false);
            // The label gets a GlobalStatusUpdate component, and json keeps that component rather
            // than the Text.
            json.globalStatusMessage = Label("txtGlobalStatus", canvas, "", false).gameObject.Add<GlobalStatusUpdate>();
            json.txtCurrentConfig = Label("txtCurrentConfig", canvas, "Current Config: None");
            Toggle("btnSave", canvas, "Save as", savePanel);

            var loadPanel = Ui("pnlLoad", canvas, false);
            // Config buttons are made from the ConfigButton prefab inside pnlLoadContent.
            var configs = loadPanel.Add<ConfigButtonController>(c =>
            {
                c.loadContentPanel = Ui("pnlLoadContent", loadPanel.transform);
                c.configButtonPrefab = configButton;
            });
            Button("btnLoad", loadPanel.transform, "Load", configs, "LoadConfig");
            Toggle("btnOpenLoad", canvas, "Load", loadPanel);

            var help = Go("Help", canvas);
            var helpController = help.Add<HelpButtonController>(h => h.helpButtons = new List<GameObject>());
            // Two topics produce pnlHelpCreate and pnlHelpLink, each with a "?" toggle under Help.
            foreach (var topic in new[] { "Create", "Link" })
            {
                var helpPanel = Ui("pnlHelp" + topic, canvas, false);
                Label("txtHelp" + topic, helpPanel.transform, topic == "Create"
                    ? "Right-click to open the catalog, click an entry to place a node."
                    : "Drag from a node's bottom selector to another node's top selector.");
                var toggle = Toggle("btnHelp" + topic, help.transform, "?", helpPanel);
                // Each toggle also calls DisableHelpMenus with itself, and the list filled on the
                // next line holds every help toggle.
                Wire(toggle.GetComponent<Button>().onClick, helpController, "DisableHelpMenus", toggle.gameObject);
                helpController.helpButtons.Add(toggle.gameObject);
            }
        }

        /// <summary>
        /// A hoverable node part with a box collider sized to the part, a 1.1 hover scale and a 0.1
        /// s scale time.
        /// </summary>
        static void NodePart<T>(string name, Transform node, Vector3 position, Vector3 size) where T : MouseOver
        {
            var go = Go(name, node, position);
            go.Add<BoxCollider>(b => b.size = size);
            go.Add<MeshRenderer>();
            go.Add<T>(m =>
            {
                m.mouseScaleAmount = 1.1f;
                m.scaleTime = 0.1f;
            });
            var line = go.GetComponent<LineRenderer>();
            // The line renderer is set up only when the part already carries one; otherwise this
            // step is skipped.
            if (line != null) line.positionCount = 20;
        }

        static TextMesh NodeText(string name, Transform node, Vector3 position)
        {
            var go = Go(name, node, position);
            // Scaled to a tenth; Show lists these as "mesh" lines prefixed with the node's name.
            go.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            go.Add<MeshRenderer>();
            var text = go.Add<TextMesh>();
            go.Add<ThreeDTextFormat>();
            return text;
        }

        /// <summary>
        /// A button whose click runs TogglePanel.ToggleSelectedPanel on the given panel; callers
        /// receive the TogglePanel.
        /// </summary>
        static TogglePanel Toggle(string name, Transform parent, string label, GameObject panel)
        {
            var button = Button(name, parent, label);
            var toggle = button.gameObject.Add<TogglePanel>(t => t.panelToToggle = panel);
            Wire(button.onClick, toggle, "ToggleSelectedPanel");
            return toggle;
        }

        // the job-system and sensor samples
        static void Samples()
        {
            MainCamera(null, new Vector3(0, 0, -30));
            Go("HashPosition").Add<HashPosition>(h =>
            {
                h.hashScale = 1;
                h.numBuckets = 10;
                h.motionScale = 10;
                h.frequency = 1;
            });
            // Four test objects at x = 0, 5, 10 and 15.
            for (int i = 0; i < 4; i++)
                Go("HashTest " + i, null, new Vector3(i * 5, 0, 0)).Add<HashTestComponent>();

            var sphere = Engine.Prefab("Sphere");
            sphere.Add<MeshRenderer>();
            Go("Test").Add<Test>(t =>
            {
                t.toSpawn = sphere;
                t.spawnCount = 10;
            });
            Go("TestVHash").Add<TestVHash>();

            var texture = Go("TextureTest");
            texture.Add<MeshRenderer>();
            texture.Add<TextureTest>();

            var points = Go("PathPoints");
            points.Add<PathPoints>();
            // Five points at x = 0, 3, 6, 9, 12, with z alternating between 0 and 3 through i % 2.
            for (int i = 0; i < 5; i++)
                Go("Point " + i, points.transform, new Vector3(i * 3, 0, i % 2 * 3));

            var cube = Go("SelectCube", null, new Vector3(0, 5, 0));
            // Stretched to twice its length along x.
            cube.transform.localScale = new Vector3(2, 1, 1);
            cube.Add<MeshFilter>(f => f.sharedMesh = CubeMesh());
            cube.Add<MeshRenderer>();
            cube.Add<SelectCubeMeshProcessing>();
        }

        // a unit cube with four vertices and one normal per face
        static Mesh CubeMesh()
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            foreach (var n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                // a is a direction perpendicular to the face normal: up for the x faces, right for
                // the others. b = n × a completes the pair, so for n = right, a = up and b =
                // forward.
                Vector3 a = n.x != 0 ? Vector3.up : Vector3.right, b = Vector3.Cross(n, a);
                // The four sign pairs walk around the face in order, so consecutive vertices are
                // adjacent corners.
                foreach (var (s, t) in new[] { (-1, -1), (-1, 1), (1, 1), (1, -1) })
                {
                    // For n = right this gives x = 0.5 with y and z at ±0.5: a face of the cube
                    // centred on the origin.
                    vertices.Add((n + a * s + b * t) * 0.5f);
                    normals.Add(n);
                }
            }
            var mesh = Engine.Asset<Mesh>();
            mesh.vertices = vertices.ToArray();
            mesh.normals = normals.ToArray();
            return mesh;
        }
    }
}
