/*
 * Binds a hotkey and an open-at-start flag in its own section, then creates one persistent GUI
 * window that lists other config sections and edits their entries in place. Each frame the window
 * asks Sections which sections to offer as tabs, keeps those that have editable entries, and draws
 * one row per entry of the chosen section. Each row's control is picked from the entry's value
 * type and acceptable values. Changes are written straight to the entry's BoxedValue, so anything
 * reading the config sees them on its next read. Text typed into a box is held per entry until a
 * slider move or a reset clears it.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace BossKit.Fight;

/// <summary>
/// An on-screen window for tuning config entries while playing.  Every entry is a row:
/// a slider for a bound range, a tickbox, a pick from the list, or a text box; a little ↺
/// puts a value back to its default.  <see cref="Sections"/> names the sections offered
/// first, <see cref="Offer"/> the prefixes listed under Other…, and <c>TunerOpen</c>
/// opens it at start.
/// </summary>
internal sealed class Tuner : Part
{
    /// <summary>
    /// Config section holding the tuner's own two entries, not one of the sections it edits.
    /// </summary>
    private readonly string section;
    private ConfigEntry<KeyboardShortcut> key;
    private ConfigEntry<bool> openAtStart;

    public override string Name => "Tuner";
    /// <summary>
    /// Called on every window redraw, so the tabs follow whatever it returns at that moment.
    /// </summary>
    public System.Func<IEnumerable<string>> Sections = () => System.Array.Empty<string>();
    /// <summary>
    /// A config section whose name starts with any of these prefixes is listed under Other….
    /// </summary>
    public string[] Offer = { "Move:" };

    public Tuner(string section = "0. Practice") { this.section = section; }

    public override void Bind(ConfigFile config)
    {
        key = config.Bind(section, "TunerKey", new KeyboardShortcut(KeyCode.F6),
            "");
        openAtStart = config.Bind(section, "TunerOpen", false, "");
        // The window object survives scene loads, so each call to Bind makes one more window that
        // lasts for the whole session.
        var go = new GameObject("BossKit Tuner");
        Object.DontDestroyOnLoad(go);
        var w = go.AddComponent<Window>();
        w.Config = config;
        w.Tool = this;
        // The window starts closed, so Open(false) returns at once and saves no cursor state.
        w.Open(openAtStart.Value);
    }

    public override void Build(Rig r) { }  // it only reads the config, which the mod already has

    // ----------------------------------------------------------------------

    private sealed class Window : MonoBehaviour
    {
        public ConfigFile Config;
        public Tuner Tool;
        private bool open;
        private bool wasVisible;
        /// <summary>
        /// The cursor state from when the window opened, put back when it closes.
        /// </summary>
        private CursorLockMode wasLock;
        /// <summary>
        /// In unscaled GUI units, since OnGUI scales the GUI matrix before drawing.
        /// </summary>
        private Rect rect = new Rect(20, 110, 540, 560);
        private Texture2D backing;
        private Vector2 scroll;
        /// <summary>
        /// The section being shown; cleared on each open so Draw falls back to the first offered
        /// section.
        /// </summary>
        private string chosen;
        private bool listAll;
        /// <summary>
        /// Text a box is showing for an entry while it is being edited, so a half-typed value
        /// survives redraws.
        /// </summary>
        private readonly Dictionary<ConfigEntryBase, string> typed = new Dictionary<ConfigEntryBase, string>();

        private void Update()
        {
            Key();
        }

        /// <summary>The key toggles the window.</summary>
        private void Key()
        {
            if (Tool.key != null && Tool.key.Value.IsDown()) Open(!open);
        }

        public void Open(bool on)
        {
            if (on == open) return;
            open = on;
            if (open)
            {
                wasVisible = Cursor.visible;
                wasLock = Cursor.lockState;
                chosen = null;
            }
            else
            {
                Cursor.visible = wasVisible;
                Cursor.lockState = wasLock;
            }
        }

        private void OnGUI()
        {
            if (!open) return;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;          // we are steering, not them

            // Blown up with the resolution, so a row stays the same size on your screen
            // as on theirs (unity scales by the screen height).
            float k = Mathf.Max(1, Screen.height / 1080f);
            // At 2160 pixels high k is 2, so the 540-wide window covers 1080 screen pixels; below
            // 1080 k stays 1 and nothing shrinks. The old matrix is put back afterwards so other
            // GUI code is not scaled.
            Matrix4x4 gui = GUI.matrix;
            GUI.matrix = Matrix4x4.Scale(new Vector3(k, k, 1));
            // A 1×1 translucent dark texture, made once and stretched under the window each frame.
            if (backing == null)
            {
                backing = new Texture2D(1, 1) { name = "Tuner Backing" };
                backing.SetPixel(0, 0, new Color(0.05f, 0.05f, 0.07f, 0.82f));
                backing.Apply();
            }
            GUI.DrawTexture(rect, backing);
            // GUILayout.Window returns the rect after any drag, and storing it keeps the window
            // where it was dropped.
            rect = GUILayout.Window(32883, rect, Draw, "Tuner (" + Tool.key.Value + " closes)");
            GUI.matrix = gui;
        }

        private void Draw(int id)
        {
            // A section with no entries other than shortcuts, or not in the config at all, is
            // dropped; Distinct keeps the first place of a repeated name.
            var sections = Tool.Sections().Where(s => Entries(s).Any()).Distinct().ToList();
            // A pick that has left the offered list is kept, so a section chosen under Other…
            // stays shown.
            if (chosen == null) chosen = sections.FirstOrDefault();

            // the offered sections first, in the order they are given
            GUILayout.BeginHorizontal();
            foreach (string s in sections)
                if (GUILayout.Toggle(chosen == s, s.Replace("Move: ", ""), "Button")) chosen = s;
            listAll = GUILayout.Toggle(listAll, "Other…", "Button", GUILayout.Width(70));
            GUILayout.EndHorizontal();

            if (listAll)
            {
                // Every config section matching an Offer prefix, sorted by name.
                var all = Config.Keys.Select(d => d.Section)
                    .Where(s => Tool.Offer.Any(s.StartsWith)).Distinct().OrderBy(s => s).ToList();
                int n = 0;
                GUILayout.BeginHorizontal();
                foreach (string s in all)
                {
                    if (GUILayout.Button(s.Replace("Move: ", ""))) { chosen = s; listAll = false; }
                    // After every fourth button the row is closed and a new one opened, so the
                    // list wraps four to a row.
                    if (++n % 4 == 0) { GUILayout.EndHorizontal(); GUILayout.BeginHorizontal(); }
                }
                GUILayout.EndHorizontal();
            }

            if (chosen == null)
            {
                GUILayout.Label("Spam a move (F7) to see its settings, or pick one under Other…");
                GUI.DragWindow();
                return;
            }
            GUILayout.Label(chosen + ": most changes take at the move's next go");

            // The scroll view gets the window height less 150 for the header and tooltip line: 410
            // at the starting height of 560.
            scroll = GUILayout.BeginScrollView(scroll, GUILayout.Height(rect.height - 150));
            foreach (var e in Entries(chosen)) Row(e);
            GUILayout.EndScrollView();
            // Shows the description of the hovered row label, or the default value from a hovered
            // ↺ button.
            GUILayout.Label(GUI.tooltip, GUILayout.Height(54));
            GUI.DragWindow();
        }

        /// <summary>A section's settings, keyboard shortcuts left out.</summary>
        private IEnumerable<ConfigEntryBase> Entries(string s) =>
            Config.Keys.Where(d => d.Section == s).Select(d => Config[d])
                .Where(e => e.SettingType != typeof(KeyboardShortcut));

        private void Row(ConfigEntryBase e)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(new GUIContent(e.Definition.Key, e.Description?.Description ?? ""), GUILayout.Width(170));
            var v = e.BoxedValue;
            // A float or int gets a slider only when it has a range; without one it falls through
            // to the text box.
            if (v is float f && e.Description?.AcceptableValues is AcceptableValueRange<float> fr)
                Number(e, f, fr.MinValue, fr.MaxValue, false);
            else if (v is int i && e.Description?.AcceptableValues is AcceptableValueRange<int> ir)
                Number(e, i, ir.MinValue, ir.MaxValue, true);
            else if (v is bool b)
            {
                bool nb = GUILayout.Toggle(b, b ? "yes" : "no");
                if (nb != b) e.BoxedValue = nb;
            }
            else if (v is string str && e.Description?.AcceptableValues is AcceptableValueList<string> list)
            {
                foreach (string cand in list.AcceptableValues)
                    if (GUILayout.Toggle(str == cand, cand, "Button") && str != cand) e.BoxedValue = cand;
            }
            else
            {
                // anything else: a text box, applied with "set"
                string before = Typed(e, System.Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? "");
                // The box keeps the typed text from frame to frame. The text is applied only on
                // "set", and an exception thrown while applying it is caught and dropped, leaving
                // the typed text in the box.
                string now = GUILayout.TextField(before);
                typed[e] = now;
                if (GUILayout.Button("set", GUILayout.Width(40)))
                {
                    try { e.SetSerializedValue(now); }
                    catch (System.Exception) { }
                }
            }
            if (GUILayout.Button(new GUIContent("↺", "Back to its default: " + e.DefaultValue), GUILayout.Width(26)))
            {
                // Dropping the typed text makes the box show the restored default again.
                e.BoxedValue = e.DefaultValue;
                typed.Remove(e);
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// An int entry comes in as a float with whole set, and is rounded both on the slider and
        /// when stored.
        /// </summary>
        private void Number(ConfigEntryBase e, float value, float min, float max, bool whole)
        {
            float s = GUILayout.HorizontalSlider(value, min, max, GUILayout.Width(190));
            if (whole) s = Mathf.Round(s);
            string before = Typed(e, value.ToString(whole ? "0" : "0.###", System.Globalization.CultureInfo.InvariantCulture));
            string now = GUILayout.TextField(before, GUILayout.Width(70));
            // An edit to the box this frame wins over the slider. Typing "2.5" in a 0 to 2 range
            // stores 2 but leaves "2.5" in the box, and typing "-" stores nothing until it parses.
            if (now != before)
            {
                // edit the number too: nothing is applied until it reads as one,
                // and a change that does keeps the box holding what was typed
                typed[e] = now;
                if (float.TryParse(now, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out float t))
                    Set(e, Mathf.Clamp(t, min, max), whole, keepTyped: true);
            }
            else if (!Mathf.Approximately(s, value)) Set(e, s, whole);
        }

        private void Set(ConfigEntryBase e, float to, bool whole, bool keepTyped = false)
        {
            // An int entry is stored as a boxed int and a float entry as a boxed float, each
            // matching the entry's own type.
            e.BoxedValue = whole ? (object)Mathf.RoundToInt(to) : to;
            if (!keepTyped) typed.Remove(e);
        }

        /// <summary>What the box reads when the number is not retyping it.</summary>
        private string Typed(ConfigEntryBase e, string current) =>
            typed.TryGetValue(e, out string t) ? t : current;
    }
}
