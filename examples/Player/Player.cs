/*
 * Drives the simulation from text: the constructor prepares the static Engine and registers the
 * scenes, Load opens one, and Step advances it in frames of fixed length. Execute parses one
 * command and acts on the engine's input state or on active UI objects, which it finds through
 * Find. Through its out parameter it also says how many frames should follow, and Run pairs it
 * with Step for scripted use. Show and Named turn the visible UI into plain text lines so a caller
 * can check the result.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RoboticsPlayer
{
    /// <summary>
    /// Unity's part: registers the scenes, runs the player loop on the stand-in engine and carries out the
    /// typed commands (input, UI events, queries) between frames.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// Seconds passed to every Engine.Step call made here; the default 0.02 gives 50 steps per
        /// simulated second.
        /// </summary>
        readonly float frameTime;

        public Player(string dataPath, float frameTime = 0.02f)
        {
            // Engine is used only through static members, so every Player instance shares one
            // engine, and this reset affects any other instance too.
            Engine.Reset();
            Engine.DataPath = dataPath;
            Scenes.Register();
            this.frameTime = frameTime;
        }

        public void Load(string scene) => Engine.LoadScene(scene);

        public void Step(int frames = 1)
        {
            // The check runs before each frame, so a quit requested during frame 2 of Step(5)
            // stops after 2 frames.
            for (int i = 0; i < frames && !Engine.QuitRequested; i++) Engine.Step(frameTime);
        }

        // runs a command, then the frames it asks for
        public string Run(string command)
        {
            // Commands that set frames to 0 (show, quit, unknown words) leave the scene where it
            // was.
            string output = Execute(command, out int frames);
            Step(frames);
            return output;
        }

        // carries out a command; frames is how many frames should run before the next one
        public string Execute(string line, out int frames)
        {
            // Default of one frame; it still holds for a blank line and for any command that
            // throws before assigning frames.
            frames = 1;
            // At most three parts: "type inpSearch hello world" gives "type", "inpSearch" and
            // "hello world", so only the last argument keeps its spaces.
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            string arg = words.Length > 1 ? words[1] : "", rest = words.Length > 2 ? words[2] : "";
            // a name that is the last argument may hold spaces
            string name = line.Trim().Substring(words[0].Length).Trim();
            // Parse failures, unknown key names and objects not found all end in the catch, so one
            // bad command returns a message instead of stopping a script.
            try
            {
                switch (words[0])
                {
                    // "wait 3" makes Run step three frames; "wait 0" steps none.
                    case "wait": frames = int.Parse(arg); return "";
                    // Screen coordinates are read with a decimal point, e.g. "mouse 320.5 200".
                    case "mouse": Engine.SetMousePosition(new Vector3(Number(arg), Number(rest), 0)); return "";
                    case "press": Engine.SetMouseButton(int.Parse(arg), true); return "";
                    case "release": Engine.SetMouseButton(int.Parse(arg), false); return "";
                    case "scroll": Engine.Scroll(Number(arg)); return "";
                    // Key names are matched case-insensitively, so "key escape" and "key Escape"
                    // both work.
                    case "key": Engine.SetKey(Enum.Parse<KeyCode>(arg, true), true); return "";
                    case "keyup": Engine.SetKey(Enum.Parse<KeyCode>(arg, true), false); return "";
                    case "axis": Engine.SetAxis(arg, Number(rest)); return "";
                    // Invokes the button's listeners directly, without pointer events; the name
                    // may be a path or the button's visible label.
                    case "click": Find(name).GetComponent<Button>().onClick.Invoke(); return "";
                    case "hover": Engine.PointerEnter(Find(name)); return "";
                    case "leave": Engine.PointerExit(Find(name)); return "";
                    // Sets the text and then raises onEndEdit as if editing ended; the field name
                    // is one word, the text may hold spaces.
                    case "type":
                        var field = Find(arg).GetComponent<InputField>();
                        field.text = rest;
                        field.onEndEdit.Invoke(rest);
                        return "";
                    // choose takes an option index, slide a value with a decimal point.
                    case "choose": Find(arg).GetComponent<Dropdown>().value = int.Parse(rest); return "";
                    case "slide": Find(arg).GetComponent<Slider>().value = Number(rest); return "";
                    case "where":
                        Vector3 position = Find(name).transform.position;
                        var cam = Camera.main;
                        // The screen position is added only when Camera.main finds a camera, so
                        // scenes without a MainCamera-tagged camera report the world position
                        // alone.
                        return name + " world " + position + (cam == null ? "" : " screen " + cam.WorldToScreenPoint(position));
                    case "show": frames = 0; return Show();
                    case "quit": frames = 0; Application.Quit(); return "";
                    default: frames = 0; return "unknown command: " + words[0];
                }
            }
            catch (Exception e)
            {
                // Reports the inner exception's message when there is one (one level only),
                // otherwise the exception's own.
                return "error: " + (e.InnerException ?? e).Message;
            }
        }

        /// <summary>
        /// InvariantCulture keeps '.' as the decimal separator on every machine locale.
        /// </summary>
        static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        // an active object by name, or by path from one: "Node-Sequence-3/ChildSelector"; else a button by its label
        static GameObject Find(string path)
        {
            // "Node-Sequence-3/ChildSelector" splits into a root name looked up scene-wide and
            // child names resolved one level at a time.
            string[] names = path.Split('/');
            // When no active object has the root name, the first button whose child Text shows
            // that string is used, so "click Start" reaches btnStart.
            var go = GameObject.Find(names[0])
                ?? Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.GetComponentInChildren<Text>()?.text == names[0])?.gameObject;
            // Once a segment is missing, go stays null for the rest of the path.
            foreach (var name in names.Skip(1)) go = go?.transform.Find(name)?.gameObject;
            // The ArgumentException becomes "error: no active object ..." in Execute.
            return go ?? throw new ArgumentException("no active object " + path);
        }

        // a button's label is named after the button; a catalog entry's after the entry
        static string Named(Component c)
        {
            // Climbs only through objects named "Text" or "btnName": a label under btnStart
            // reports as btnStart, and a list node's btnName label reports as the list node.
            var t = c.transform;
            while (t.parent != null && (t.name == "Text" || t.name == "btnName")) t = t.parent;
            return t.name;
        }

        // what the screen would show: texts, fields, dropdowns, sliders, 3D texts, GUI labels and the cursor
        public static string Show()
        {
            // Sections come in a fixed order (text, input, dropdown, slider, mesh, gui, cursor),
            // one line per object.
            var sb = new StringBuilder();
            // && binds tighter than ||, so root-level texts are always listed; other texts are
            // skipped when they sit inside an InputField (reported as input) or under a
            // "btnArrow".
            foreach (var t in Object.FindObjectsOfType<Text>().Where(t => t.transform.parent == null
                || t.transform.parent.GetComponent<InputField>() == null && t.transform.parent.name != "btnArrow"))
                sb.AppendLine("text " + Named(t) + ": " + t.text);
            foreach (var f in Object.FindObjectsOfType<InputField>())
                sb.AppendLine("input " + f.name + ": " + f.text);
            foreach (var d in Object.FindObjectsOfType<Dropdown>())
                sb.AppendLine("dropdown " + d.name + ": " + (d.options.Count > 0 ? d.options[d.value].text : ""));
            foreach (var s in Object.FindObjectsOfType<Slider>())
                sb.AppendLine("slider " + s.name + ": " + s.value);
            foreach (var m in Object.FindObjectsOfType<TextMesh>())
                sb.AppendLine("mesh " + m.transform.parent?.name + "/" + m.name + ": " + m.text);
            foreach (var g in Engine.GuiTexts)
                sb.AppendLine("gui " + g);
            if (Engine.CursorTexture != null)
                sb.AppendLine("cursor " + Engine.CursorTexture.name);
            // Drops the final line break; a scene with none of these objects yields "".
            return sb.ToString().TrimEnd();
        }
    }
}
