// Part of the Unity stand-in (Unity can't be had here): the player's screen and hands on a console.
// It reads one command a line, runs it between frames and prints what the active scene shows.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class HostConsole
    {
        /// <summary>Components whose objects `show` lists with their world position (players, NPCs, items, creatures).</summary>
        public static readonly List<Type> Positioned = new List<Type>();
        /// <summary>Other things `show` lists: a description of an object, or null to leave it out.</summary>
        public static readonly List<Func<GameObject, string>> Described = new List<Func<GameObject, string>>();

        private const string Help = "commands: show, type <object> <text...>, click <object>, axis <Horizontal|Vertical> <value>, mouse <x> <y>, key <KeyCode>, wait <seconds>, quit";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Reads commands from input on a background thread while the frames run; each command runs
        /// between two frames and what it prints goes to output. Ends on quit or at the end of input,
        /// destroying what is still alive as a quit in Unity does.
        /// </summary>
        public static void Run(TextReader input, TextWriter output)
        {
            var lines = new ConcurrentQueue<string>();
            bool ended = false;
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Enqueue(line);
                Volatile.Write(ref ended, true);
            }) { IsBackground = true, Name = "Console input" };
            reader.Start();
            while (!Host.QuitRequested)
            {
                Host.Frame();
                if (lines.TryDequeue(out string line))
                {
                    string said = Execute(line);
                    if (said.Length > 0) output.WriteLine(said);
                    output.Flush();
                }
                else if (Volatile.Read(ref ended) && lines.IsEmpty) Application.Quit();
            }
            Host.DestroyAll();
        }

        /// <summary>Runs one command (between frames; `wait` runs the frames itself) and returns what it prints.</summary>
        public static string Execute(string line)
        {
            line = line?.Trim() ?? "";
            if (line.Length == 0) return "";
            int space = line.IndexOf(' ');
            string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (command)
            {
                case "show": return Show();
                case "type": return Type(rest);
                case "click": return Click(Unquote(rest));
                case "axis":
                    if (args.Length != 2 || !TryFloat(args[1], out float v)) return "usage: axis <Horizontal|Vertical> <value>";
                    string axis = args[0].Equals("horizontal", StringComparison.OrdinalIgnoreCase) ? "Horizontal"
                        : args[0].Equals("vertical", StringComparison.OrdinalIgnoreCase) ? "Vertical" : null;
                    if (axis == null) return "no axis \"" + args[0] + "\" (Horizontal or Vertical)";
                    Input.SetAxis(axis, v);
                    return "";
                case "mouse":
                    if (args.Length != 2 || !TryFloat(args[0], out float x) || !TryFloat(args[1], out float y)) return "usage: mouse <x> <y>";
                    EventSystem.Release();
                    Input.Click(new Vector2(x, y));
                    return "";
                case "key":
                    if (args.Length != 1 || !Enum.TryParse(args[0], true, out KeyCode key) || !Enum.IsDefined(key))
                        return "no key \"" + rest + "\" (" + string.Join(", ", Enum.GetNames(typeof(KeyCode)).Skip(1)) + ")";
                    Input.PressKey(key);
                    return "";
                case "wait":
                    if (args.Length != 1 || !TryFloat(args[0], out float seconds) || seconds < 0) return "usage: wait <seconds>";
                    Host.Wait(seconds);
                    return "";
                case "quit":
                    Application.Quit();
                    return "";
                default:
                    return "unknown command \"" + command + "\"; " + Help;
            }
        }

        private static bool TryFloat(string s, out float value) => float.TryParse(s, NumberStyles.Float, Inv, out value);

        private static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;

        // ---- hands ------------------------------------------------------------------------------

        /// <summary>type &lt;object&gt; &lt;text...&gt;: the object is one word or quoted; the text is the rest of the line.</summary>
        private static string Type(string rest)
        {
            string target, text;
            if (rest.StartsWith("\""))
            {
                int close = rest.IndexOf('"', 1);
                if (close < 0) return "usage: type <object> <text...>";
                target = rest.Substring(1, close - 1);
                text = rest.Substring(close + 1);
            }
            else
            {
                int space = rest.IndexOf(' ');
                target = space < 0 ? rest : rest.Substring(0, space);
                text = space < 0 ? "" : rest.Substring(space + 1);
            }
            if (target.Length == 0) return "usage: type <object> <text...>";
            text = Unquote(text.Trim());
            string error = Find(target, out GameObject go);
            if (error != null) return error;
            TMP_InputField field = go.GetComponent<TMP_InputField>();
            if (field == null) return target + " has no input field";
            if (!field.IsActive() || !field.IsInteractable()) return target + " is off";
            field.Select();
            field.text = text;
            return "";
        }

        private static string Click(string target)
        {
            if (target.Length == 0) return "usage: click <object>";
            string error = Find(target, out GameObject go);
            if (error != null) return error;
            Button button = go.GetComponent<Button>();
            Toggle toggle = go.GetComponent<Toggle>();
            Selectable control = (Selectable)button ?? toggle;
            if (control == null) return target + " has no button or toggle";
            if (!control.IsActive() || !control.IsInteractable()) return target + " is off";
            control.Select();
            Vector3 at = go.transform.position;
            EventSystem.Press(go, new Vector2(at.x, at.y));
            if (button != null) button.onClick.Invoke();
            else toggle.Press();
            return "";
        }

        // ---- finding objects by name or path ----------------------------------------------------

        /// <summary>The objects whose path ends with these names, in hierarchy order.</summary>
        private static List<GameObject> Matching(IEnumerable<GameObject> objects, string[] names) => objects.Where(go =>
        {
            Transform t = go.transform;
            for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != names[i]) return false;
            return true;
        }).ToList();

        /// <summary>A name, a path Parent/Child, either with #n for the n-th of several alike (as show prints them).</summary>
        private static string Find(string spec, out GameObject found)
        {
            found = null;
            string path = spec;
            int index = 0;
            int hash = spec.LastIndexOf('#');
            if (hash > 0 && int.TryParse(spec.Substring(hash + 1), NumberStyles.None, Inv, out index)) path = spec.Substring(0, hash);
            List<GameObject> all = Matching(Host.LiveObjects(), path.Split('/'));
            List<GameObject> active = all.Where(g => g.activeInHierarchy).ToList();
            if (index > 0)
            {
                if (index > active.Count) return "no object \"" + spec + "\": only " + active.Count + " active";
                found = active[index - 1];
            }
            else found = active.FirstOrDefault() ?? all.FirstOrDefault();
            if (found == null) return "no object \"" + spec + "\" in " + SceneManagement.SceneManager.GetActiveScene().name;
            return found.activeInHierarchy ? null : spec + " is not active";
        }

        /// <summary>The shortest path that names only this object among the active ones; #n where none does.</summary>
        private static string UniquePath(GameObject go, List<GameObject> active)
        {
            var names = new List<string>();
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                names.Insert(0, t.name);
                List<GameObject> alike = Matching(active, names.ToArray());
                if (alike.Count == 1) return string.Join("/", names);
            }
            return go.name + "#" + (Matching(active, new[] { go.name }).IndexOf(go) + 1);
        }

        // ---- eyes -------------------------------------------------------------------------------

        private static string Show()
        {
            var text = new StringBuilder("scene " + SceneManagement.SceneManager.GetActiveScene().name);
            List<GameObject> active = Host.LiveObjects().Where(g => g.activeInHierarchy).ToList();
            var labels = new HashSet<GameObject>();
            foreach (GameObject go in active)
            {
                if (Hidden(go)) continue;
                if (go.GetComponent<TMP_InputField>() is TMP_InputField field && field.IsActive())
                {
                    if (field.textComponent != null) labels.Add(field.textComponent.gameObject);
                    if (field.placeholder != null) labels.Add(field.placeholder.gameObject);
                }
                Selectable control = (Selectable)go.GetComponent<Button>() ?? go.GetComponent<Toggle>();
                if (control != null && control.IsActive() && Label(go) is TMP_Text label) labels.Add(label.gameObject);
            }
            foreach (GameObject go in active)
            {
                if (Hidden(go)) continue;
                var parts = new List<string>();
                if (!labels.Contains(go) && go.GetComponent<TMP_Text>() is TMP_Text t && t.IsActive() && !string.IsNullOrWhiteSpace(t.text))
                    parts.Add(Quote(t.text));
                if (go.GetComponent<TMP_InputField>() is TMP_InputField field && field.IsActive())
                {
                    string shown = "input " + Quote(field.DisplayedText);
                    if (field.text.Length == 0 && field.placeholder is TMP_Text hint && !string.IsNullOrEmpty(hint.text)) shown += " placeholder " + Quote(hint.text);
                    parts.Add("[" + shown + Off(field) + "]");
                }
                if (go.GetComponent<Button>() is Button button && button.IsActive())
                    parts.Add("[button" + (Label(go) is TMP_Text l ? " " + Quote(l.text) : "") + Off(button) + "]");
                if (go.GetComponent<Toggle>() is Toggle toggle && toggle.IsActive())
                    parts.Add("[toggle " + (toggle.isOn ? "on" : "off") + (Label(go) is TMP_Text l ? " " + Quote(l.text) : "") + Off(toggle) + "]");
                if (go.GetComponent<Slider>() is Slider slider && slider.IsActive())
                    parts.Add("[slider " + Number(slider.value) + "/" + Number(slider.maxValue) + Off(slider) + "]");
                foreach (Type type in Positioned)
                    if (go.GetComponent(type) != null)
                    {
                        Vector3 p = go.transform.position;
                        parts.Add("[" + type.Name + " at (" + Number(p.x) + ", " + Number(p.y) + ", " + Number(p.z) + ")]");
                        break;
                    }
                foreach (Func<GameObject, string> describe in Described)
                    if (describe(go) is string description) parts.Add("[" + description + "]");
                if (parts.Count > 0) text.Append('\n').Append(UniquePath(go, active)).Append(' ').Append(string.Join(" ", parts));
            }
            return text.ToString();
        }

        /// <summary>Under a disabled canvas nothing is drawn.</summary>
        private static bool Hidden(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (t.GetComponent<Canvas>() is Canvas c && c != null && !c.enabled) return true;
            return false;
        }

        private static TMP_Text Label(GameObject go) => go.GetComponentsInChildren<TMP_Text>().FirstOrDefault(t => t.enabled);
        private static string Off(Selectable s) => s.IsInteractable() ? "" : " (off)";
        private static string Quote(string s) => "\"" + s.Replace("\n", "\\n") + "\"";
        private static string Number(float f) => f.ToString("0.##", Inv);
    }
}
