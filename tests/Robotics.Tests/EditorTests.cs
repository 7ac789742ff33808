/*
 * These tests drive the node-graph editor scene end to end. They send text commands to a Player,
 * then inspect the scene objects, the NodeGraphMaster link table, the Controller's selection and
 * the UndoController's list. Small helpers build the gestures: Create opens the catalog with a
 * right-click and walks its groups, Drag presses, moves through a midpoint and releases, Link
 * drags between two selectors, Undo sends Ctrl+Z, and Order turns the logged execution output into
 * a list of node names. Steps within a test depend on the nodes, links and selection that earlier
 * steps leave behind, so their order matters.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NodeGraph;
using RoboticsPlayer;
using UnityEngine;
using UnityEngine.UI;
using UserUndo;
using Xunit;
using static Robotics.Tests.Play;

namespace Robotics.Tests
{
    // E1-E9: the node-graph editor, driven through the player's commands
    public class EditorTests
    {
        /// <summary>
        /// Only the x and y of the screen point go into the command; z is dropped.
        /// </summary>
        static void Mouse(Player player, Vector3 screen) => player.Run($"mouse {screen.x} {screen.y}");
        /// <summary>
        /// Gives the screen position of a named child of a node, such as Body, ChildSelector or
        /// ParentSelector.
        /// </summary>
        static Vector3 Part(GameObject node, string part) => Screen(node.transform.Find(part).position);

        // right-click opens the catalog at the pointer; clicking an entry places a node there
        static GameObject Create(Player player, float x, float y, params string[] entry)
        {
            // Button 1 is the right button, which opens the catalog at (x, y).
            Click(player, new Vector3(x, y, 0), 1);
            // Every entry but the last names a group. A group's arrow is clicked only while its
            // children panel is hidden, because clicking the arrow of an open group collapses it,
            // as the catalog test shows.
            foreach (var group in entry.Take(entry.Length - 1))
                if (!GameObject.Find("btn" + group).GetComponent<ListNodeFunctions>().childrenPanel.activeSelf)
                    player.Run($"click btn{group}/btnArrow");
            // The last entry is the item itself. Clicking its name, not its arrow, places the
            // node.
            player.Run($"click btn{entry.Last()}/btnName");
            player.Step(2);
            // Takes the last NodeData whose nodeName equals the item name. Last throws if no such
            // node was created.
            return Object.FindObjectsOfType<NodeData>().Last(n => n.localNodeData.nodeName == entry.Last()).gameObject;
        }

        /// <summary>
        /// Button 0 is the default. The view test passes 2 to pan.
        /// </summary>
        static void Drag(Player player, Vector3 from, Vector3 to, int button = 0)
        {
            Mouse(player, from);
            player.Run("press " + button);
            // The halfway move gives the editor pointer motion between press and release. For
            // example, a drag from (800, 700) to (800, 350) passes through (800, 525).
            Mouse(player, Vector3.Lerp(from, to, 0.5f));
            Mouse(player, to);
            player.Run("release " + button);
        }

        // from the side of the child selector that faces the child, clear of links already there
        static void Link(Player player, GameObject parent, GameObject child)
        {
            Vector3 from = parent.transform.Find("ChildSelector").position;
            // Shifts half a world unit toward the child's side. A child at an equal or greater x
            // gets +0.5; a child further left gets -0.5.
            from.x += child.transform.position.x < parent.transform.position.x ? -0.5f : 0.5f;
            Drag(player, Screen(from), Part(child, "ParentSelector"));
        }

        // the names of the nodes an execution visits, in order
        static string Order(Player player, string button) => string.Join(",", Regex.Matches(Log(() => player.Run("click " + button)), "Name: (\\w+)").Select(m => m.Groups[1].Value));
        /// <summary>
        /// The screen point of the link's "Link Collider 10" child serves as the place to click or
        /// hover on a link.
        /// </summary>
        static Vector3 OnLink(Node_Link link) => Screen(link.transform.Find("Link Collider 10").position);

        static void Undo(Player player)
        {
            // Control goes down before Z and comes up after it, so Z arrives while Control is
            // held.
            player.Run("key LeftControl");
            player.Run("key Z");
            player.Run("keyup Z");
            player.Run("keyup LeftControl");
            player.Step(3);
        }

        /// <summary>
        /// Looked up again on every access rather than cached.
        /// </summary>
        static Controller Controller => Object.FindObjectOfType<Controller>();
        static bool Selected(GameObject node) => Controller.selectedGameObjects.Contains(node);

        [Fact]
        public void TheCatalogGroupsExpandsAndDescribesItsEntries()
        {
            // The collapsed catalog shows only its four group headers.
            var player = Scene("NodeGraph");
            string show = player.Run("show");
            foreach (var header in new[] { "Composite", "Events", "Tactics", "Primitives" })
                Assert.Contains($"text btn{header}: {header}", show);
            // Sequence stays hidden until Composite is expanded.
            Assert.DoesNotContain("Sequence", show);

            player.Run("click btnTactics/btnArrow");
            show = player.Run("show");
            Assert.Contains("text btnRecon: Recon", show);
            Assert.Contains("text btnDefend: Defend", show);
            Assert.DoesNotContain("Sweep", show);
            // Recon is a nested group inside Tactics, and Sweep appears only once Recon is opened.
            player.Run("click btnRecon/btnArrow");
            Assert.Contains("text btnSweep: Sweep", player.Run("show"));
            // Collapsing Tactics hides its nested groups as well, even though Recon was left open.
            player.Run("click btnTactics/btnArrow");
            Assert.DoesNotContain("Recon", player.Run("show"));

            player.Run("click btnEvents/btnArrow");
            // Hovering an entry shows its description and its action name; leaving the entry
            // removes them.
            player.Run("hover btnOn Start");
            show = player.Run("show");
            Assert.Contains("text Value: Fires when the mission starts", show);
            Assert.Contains("text Value: TestAction", show);
            player.Run("leave btnOn Start");
            Assert.DoesNotContain("Fires when", player.Run("show"));
        }

        [Fact]
        public void AClickedCatalogEntryIsPlacedWhereTheCatalogWasOpened()
        {
            var player = Scene("NodeGraph");
            var node = Create(player, 800, 700, "Composite", "Sequence");
            // Precision 1 compares to one decimal place, so the node must sit at the right-click
            // point.
            Assert.Equal(800, Screen(node.transform.position).x, 1);
            Assert.Equal(700, Screen(node.transform.position).y, 1);
            string show = player.Run("show");
            Assert.Contains($"mesh {node.name}/TagText: Composite", show);
            // The descriptor text is wrapped with a newline every few words.
            Assert.Contains($"mesh {node.name}/DescriptorText: Sequence: Runs \nits children \nin order \nuntil one \nfails", show);
            // The creation panel closes once the node is placed.
            Assert.Null(GameObject.Find("pnlCreate"));
            var undo = Object.FindObjectOfType<UndoController>();
            // Entry 0 holds the latest recorded action; the marquee check at the end of the
            // selection test relies on the same order.
            Assert.Equal(UndoTypes.Create, ((UndoObject)undo.undoList[0]).eventType);
        }

        [Fact]
        public void DraggingFromAChildSelectorToAParentSelectorLinksTheNodes()
        {
            var player = Scene("NodeGraph");
            var a = Create(player, 800, 700, "Composite", "Sequence");
            // b lies straight below a, so Link presses on the +0.5 side of a's child selector.
            var b = Create(player, 800, 350, "Composite", "Selector");
            Link(player, a, b);
            var master = NodeGraphMaster.Instance;
            var link = Assert.Single(master.links.Values);
            Assert.Same(a.GetComponent<Graph_Node_Game>(), link.startNode);
            // Making a link also sets the child's Parent.
            Assert.Same(a.GetComponent<Graph_Node_Game>(), b.GetComponent<Graph_Node_Game>().Parent);
            // The "Link" tag is what FindGameObjectsWithTag searches for in the delete test.
            Assert.Equal("Link", link.tag);
            // hovering the link widens it, leaving narrows it back
            var line = link.GetComponent<LineRenderer>();
            float width = line.widthMultiplier;
            // (300, 900) is the empty spot these tests use to put the pointer off every node and
            // link.
            player.Run("mouse 300 900");
            player.Step(10);
            Mouse(player, OnLink(link));
            player.Step(10);
            // While hovered, the width is scaled by mouseScaleAmount.
            Assert.Equal(width * link.mouseScaleAmount, line.widthMultiplier, 4);
            player.Run("mouse 300 900");
            // Narrowing back is given 20 frames, while widening is given 10.
            player.Step(20);
            Assert.Equal(width, line.widthMultiplier, 4);

            // Linking the same pair again adds no second link, and neither does dragging from a
            // node's child selector to its own parent selector.
            Link(player, a, b);
            Drag(player, Part(b, "ChildSelector"), Part(b, "ParentSelector"));
            Assert.Single(master.links);

            // No group is named here, so this relies on Composite still being expanded from the
            // earlier Create calls.
            var c = Create(player, 1200, 700, "Sequence");
            // A drag that ends on empty space adds no link.
            Drag(player, Part(c, "ChildSelector"), new Vector3(1500, 200, 0));
            Assert.Single(master.links);
        }

        [Fact]
        public void NodesAreSelectedByClickShiftCtrlAndMarquee()
        {
            var player = Scene("NodeGraph");
            var a = Create(player, 700, 700, "Composite", "Sequence");
            var b = Create(player, 1100, 700, "Composite", "Selector");
            // a hovered part grows, and shrinks back when the pointer leaves
            var body = a.transform.Find("Body");
            Mouse(player, Part(a, "Body"));
            player.Step(10);
            // Hovering scales the body up to 1.1; leaving brings it back to 1.
            Assert.Equal(1.1f, body.localScale.x, 3);
            player.Run("mouse 300 900");
            player.Step(20);
            Assert.Equal(1f, body.localScale.x, 3);

            Click(player, Part(a, "Body"));
            Assert.True(Selected(a));
            // A selected node's first child mesh takes MaterialChange's selected material.
            Assert.Same(Object.FindObjectOfType<MaterialChange>().selectedMaterials[0], a.transform.GetChild(0).GetComponent<MeshRenderer>().materials[0]);
            // a deselected node's outline stops pulsing: its colours no longer swap
            var change = Object.FindObjectOfType<MaterialChange>();
            // Clicking empty space deselects a. Its outline colour is read and then checked
            // unchanged after 300 frames.
            Click(player, new Vector3(300, 900, 0));
            Vector4 color = change.color1;
            player.Step(300);
            Assert.Equal(color, change.color1);
            Click(player, Part(a, "Body"));

            // Shift-click adds b to the selection rather than replacing a.
            player.Run("key LeftShift");
            Click(player, Part(b, "Body"));
            player.Run("keyup LeftShift");
            Assert.True(Selected(a) && Selected(b));
            // While several nodes are selected, each is parented under a "MultiSelect" object.
            Assert.Equal("MultiSelect", a.transform.parent.name);

            // Ctrl-click removes b from the selection.
            player.Run("key LeftControl");
            Click(player, Part(b, "Body"));
            player.Run("keyup LeftControl");
            Assert.False(Selected(b));

            Click(player, new Vector3(300, 900, 0));
            Assert.Empty(Controller.selectedGameObjects);
            // The marquee from (500, 900) to (1300, 500) encloses both a at (700, 700) and b at
            // (1100, 700).
            Drag(player, new Vector3(500, 900, 0), new Vector3(1300, 500, 0));
            Assert.True(Selected(a) && Selected(b));
            Assert.Equal(UndoTypes.MarqueeSelect, ((UndoObject)Object.FindObjectOfType<UndoController>().undoList[0]).eventType);
        }

        [Fact]
        public void ANodeAndAGroupAreDraggedWithTheirLinks()
        {
            var player = Scene("NodeGraph");
            var a = Create(player, 700, 700, "Composite", "Sequence");
            var b = Create(player, 1100, 400, "Composite", "Selector");
            Link(player, a, b);
            var link = NodeGraphMaster.Instance.links.Values.Single();
            // GetPositions fills at most as many points as the array holds, here 20.
            var line = new Vector3[20];
            link.GetComponent<LineRenderer>().GetPositions(line);

            Vector3 start = a.transform.position;
            // Dragging a's body 150 px up moves a, and the link's first point follows it.
            Drag(player, Part(a, "Body"), Part(a, "Body") + new Vector3(0, 150, 0));
            Assert.True(a.transform.position.y > start.y + 1);
            var moved = new Vector3[20];
            link.GetComponent<LineRenderer>().GetPositions(moved);
            Assert.NotEqual(line[0], moved[0]);

            player.Run("key LeftShift");
            Click(player, Part(b, "Body"));
            player.Run("keyup LeftShift");
            player.Step(2);
            // After a shift-click makes a group of two, a MoveGizmo appears. Dragging it 200 px
            // right moves both nodes by the same world shift, within 1e-3.
            var gizmo = GameObject.Find("MoveGizmo");
            Vector3 aAt = a.transform.position, bAt = b.transform.position;
            Drag(player, Screen(gizmo.transform.position), Screen(gizmo.transform.position) + new Vector3(200, 0, 0));
            Vector3 shift = a.transform.position - aAt;
            Assert.True(shift.x > 1);
            Assert.True(Near(b.transform.position - bAt, shift, 1e-3f));
            // The pointer is moved off the nodes before Ctrl+Z, which restores a's position from
            // before the group move.
            player.Run("mouse 100 100");
            Undo(player);
            Assert.True(Near(a.transform.position, aAt, 1e-3f));
        }

        [Fact]
        public void DeletedAndClearedNodesAndLinksComeBackOnUndo()
        {
            var player = Scene("NodeGraph");
            var a = Create(player, 800, 700, "Composite", "Sequence");
            var b = Create(player, 800, 350, "Composite", "Selector");
            Link(player, a, b);
            // The names are kept because the node and link objects are destroyed and later found
            // again by name.
            string name = a.name, linkName = NodeGraphMaster.Instance.links.Values.Single().name;
            Click(player, Part(a, "Body"));
            // Clicking the link while a is selected selects the link instead. a leaves the
            // selection and goes back under NodeGraphMaster.
            Click(player, OnLink(NodeGraphMaster.Instance.links.Values.Single()));
            Assert.False(Selected(a));
            Assert.Same(NodeGraphMaster.Instance.transform, a.transform.parent);
            Click(player, new Vector3(300, 900, 0));
            Click(player, OnLink(NodeGraphMaster.Instance.links.Values.Single()));
            Click(player, new Vector3(300, 900, 0));
            // Deleting a selected node removes the node and its link together.
            Click(player, Part(a, "Body"));
            player.Run("key Delete");
            player.Run("keyup Delete");
            Assert.Null(GameObject.Find(name));
            Assert.Empty(GameObject.FindGameObjectsWithTag("Link"));

            // Two undos bring back both the node and its link.
            Undo(player);
            Undo(player);
            Assert.NotNull(GameObject.Find(name));
            Assert.Single(GameObject.FindGameObjectsWithTag("Link"));
            // Three more undos step further back without logging an exception, and they leave the
            // link selected.
            Assert.DoesNotContain("Exception", Log(() => { Undo(player); Undo(player); Undo(player); }));
            Assert.True(Selected(GameObject.Find(linkName)));

            Click(player, OnLink(GameObject.Find(linkName).GetComponent<Node_Link>()));
            // Clear All removes every node. A single undo restores both nodes and a link that
            // starts at a.
            player.Run("click btnClearAll");
            Assert.Empty(Object.FindObjectsOfType<NodeData>());
            Undo(player);
            Assert.Equal(2, Object.FindObjectsOfType<NodeData>().Length);
            Assert.Same(GameObject.Find(name).GetComponent<Graph_Node_Game>(), Object.FindObjectsOfType<Node_Link>().Single().startNode);
        }

        [Fact]
        public void ConfigurationsAreSavedOverwrittenAndLoaded()
        {
            var player = Scene("NodeGraph");
            // Configurations are written under Application.dataPath in JSON/Configs, named after
            // the configuration.
            string file = Path.Combine(Application.dataPath, "JSON", "Configs", "Mission.json");
            player.Run("click btnSave");
            player.Run("type inpConfigName Mission");
            player.Run("click btnSaveAs");
            // Saving with no nodes is refused with a message.
            Assert.Contains("No nodes present", player.Run("show"));

            var a = Create(player, 800, 700, "Composite", "Sequence");
            var b = Create(player, 800, 350, "Composite", "Selector");
            Link(player, a, b);
            player.Run("type inpConfigName Mission!");
            player.Run("click btnSaveAs");
            // A name containing "!" is refused.
            Assert.Contains("Name is not in correct format", player.Run("show"));
            player.Run("type inpConfigName Mission");
            player.Run("click btnSaveAs");
            Assert.True(File.Exists(file));
            string show = player.Run("show");
            Assert.Contains("text txtCurrentConfig: Current Config: Mission", show);
            Assert.Contains("text txtGlobalStatus: Mission has been saved.", show);

            // Saving under an existing name asks before overwriting. Cancel keeps the file, and
            // Overwrite replaces it.
            player.Run("click btnSaveAs");
            Assert.Contains("already exists", player.Run("show"));
            player.Run("click btnCancelOverwrite");
            Assert.Contains("Overwrite cancelled.", player.Run("show"));
            player.Run("type inpConfigName Mission");
            player.Run("click btnSaveAs");
            player.Run("click btnOverwrite");
            Assert.Contains("has been successfully overwritten", player.Run("show"));

            // b is dragged 300 px right, then Ctrl+S rewrites the current configuration. The file
            // must contain b's new x, formatted to two decimals in the current culture.
            Drag(player, Part(b, "Body"), Part(b, "Body") + new Vector3(300, 0, 0));
            float x = b.transform.position.x;
            player.Run("key LeftControl");
            player.Run("key S");
            player.Run("keyup S");
            player.Run("keyup LeftControl");
            Assert.Contains(x.ToString("F2"), File.ReadAllText(file));

            string aName = a.name, bName = b.name;
            player.Run("click btnClearAll");
            // A file that is not a configuration is placed beside the real one before the load
            // panel opens.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(file), "Draft.txt"), "not a configuration");
            player.Run("click btnOpenLoad");
            player.Run("click btnMissionConfig");
            // The load runs where numbers take a decimal comma, so reading the saved values must
            // not depend on the decimal separator.
            InCommaCulture(() =>
            {
                player.Run("click btnLoad");
                player.Step(3);
            });
            // Loading closes its panel and restores the nodes' names, b's moved x to two decimals,
            // and the parent link.
            Assert.Null(GameObject.Find("pnlLoad"));
            var loaded = GameObject.Find(bName);
            Assert.Equal(x, loaded.transform.position.x, 2);
            Assert.Same(GameObject.Find(aName).GetComponent<Graph_Node_Game>(), loaded.GetComponent<Graph_Node_Game>().Parent);

            // A configuration saved as Second and reloaded still runs Sequence then Selector, so
            // the link survives the round trip.
            player.Run("click btnSave");
            player.Run("type inpConfigName Second");
            player.Run("click btnSaveAs");
            player.Run("click btnOpenLoad");
            player.Run("click btnSecondConfig");
            player.Run("click btnLoad");
            player.Step(3);
            Assert.Equal("Sequence,Selector", Order(player, "btnDepthFirst"));
        }

        [Fact]
        public void SearchShowsEntriesByPrefixAndRevealsTheChosenOne()
        {
            var player = Scene("NodeGraph");
            // "ho" matches entries that begin with it: Hold Position and Hover, but not Move To.
            player.Run("type inpSearch ho");
            string show = player.Run("show");
            Assert.Contains("text btnSrHold Position: Hold Position", show);
            Assert.Contains("text btnSrHover: Hover", show);
            Assert.DoesNotContain("btnSrMove To", show);

            // Choosing a result closes the results panel, reveals the entry in the catalog and
            // colours the Text of its second Button blue.
            player.Run("click btnSrHover");
            player.Step(3);
            var hover = GameObject.Find("btnHover");
            Assert.NotNull(hover);
            Assert.Equal(Color.blue, hover.GetComponentsInChildren<Button>()[1].GetComponentInChildren<Text>().color);
            Assert.Null(GameObject.Find("pnlSearchResults"));
        }

        [Fact]
        public void TheGraphExecutesDepthFirstAndBreadthFirst()
        {
            var player = Scene("NodeGraph");
            var head = Create(player, 800, 800, "Composite", "Sequence");
            var first = Create(player, 500, 400, "Composite", "Selector");
            // Hover sits two groups deep, under Primitives and then Movement.
            var second = Create(player, 1100, 400, "Primitives", "Movement", "Hover");
            Link(player, head, first);
            Link(player, head, second);

            // With a Selector on the left and Hover on the right under one Sequence, depth-first
            // visits Hover before Selector, while breadth-first visits Selector first.
            Assert.Equal("Sequence,Hover,Selector", Order(player, "btnDepthFirst"));
            Assert.Equal("Sequence,Selector,Hover", Order(player, "btnBreadthFirst"));
            // One depth-first run logs "Executed TestAction" once for each of the three nodes.
            Assert.Equal(3, Regex.Matches(Log(() => player.Run("click btnDepthFirst")), "Executed TestAction").Count);

            Click(player, new Vector3(300, 900, 0));
            // Deleting the link from head to second leaves Hover out of the run.
            Click(player, OnLink(NodeGraphMaster.Instance.links.Values.Single(l => l.endNode.gameObject == second)));
            player.Run("key Delete");
            player.Run("keyup Delete");
            Assert.Equal("Sequence,Selector", Order(player, "btnDepthFirst"));

            // a chain of three whose head is deleted runs from the next node
            Link(player, first, second);
            Click(player, new Vector3(300, 900, 0));
            Click(player, Part(head, "Body"));
            player.Run("key Delete");
            player.Run("keyup Delete");
            Assert.Equal("Selector,Hover", Order(player, "btnDepthFirst"));
        }

        [Fact]
        public void TheViewPansZoomsAndTogglesItsPanels()
        {
            var player = Scene("NodeGraph");
            var cam = Camera.main;
            Click(player, new Vector3(300, 900, 0));
            // A drag with button 2 (the middle button) 200 px to the right pans the camera to
            // negative x.
            Drag(player, new Vector3(900, 500, 0), new Vector3(1100, 500, 0), 2);
            player.Step(5);
            Assert.True(cam.transform.position.x < -0.5f);
            float size = cam.orthographicSize;
            // Scrolling up by 3 shrinks orthographicSize, which zooms in.
            player.Run("scroll 3");
            Assert.True(cam.orthographicSize < size);

            player.Run("click btnHelpCreate");
            Assert.NotNull(GameObject.Find("pnlHelpCreate"));
            // Opening one help panel closes the other.
            player.Run("click btnHelpLink");
            Assert.NotNull(GameObject.Find("pnlHelpLink"));
            Assert.Null(GameObject.Find("pnlHelpCreate"));

            // The Details button turns Controller.showDetails off.
            player.Run("click btnDetails");
            Assert.False(Controller.showDetails);
        }
    }
}
