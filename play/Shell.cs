/*
 * Turns typed lines into actions on the built World and prints what the screen shows. Execute
 * splits a line into a command word and its argument, dispatches it, and turns any failure into
 * one "error:" line, so a bad command never ends the session. Screen, Find and Point all use the
 * same visibility rules: a root must be active in the hierarchy, no object on the way may be
 * inactive or under a CanvasGroup with alpha 0, and no UI object may have its centre slid off the
 * screen. Actions call onClick, onEndEdit or a slider's value directly, or feed touches through
 * EngineLoop.Touch, and then run frames with EngineLoop.Frame so the game reacts before the next
 * line is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// The typed commands of the start (PLAN.md): screen, press, type, slide, tap, drag, wait, quit.
    /// Each command that acts runs at least one frame afterwards, so its effects show. A failing
    /// command prints one line starting "error:".
    /// </summary>
    public class Shell
    {
        /// <summary>
        /// The World whose roots, camera, sprite data and fade the commands read; set once by the
        /// constructor.
        /// </summary>
        readonly World world;
        readonly TextWriter output;
        /// <summary>
        /// Set only by "quit"; the frame loop in Program checks it after each command or frame and
        /// stops.
        /// </summary>
        public bool Quit;

        /// <summary>Frames a touch rests on its first point (drag), and on each following point.</summary>
        const int HoldFrames = 3;
        const int StepFrames = 3;

        public Shell(World world, TextWriter output)
        {
            this.world = world;
            this.output = output;
            // The game starts: Start runs before the first command looks at the screen.
            EngineLoop.Frame();
        }

        /// <summary>
        /// Blank lines do nothing. The command word ends at the first space and is matched
        /// case-sensitively, so "Press" is unknown. Everything after that space, trimmed, is the
        /// argument: "press   RetireYes" gives "RetireYes". A CommandError prints its own message;
        /// any other exception prints the command, the exception type and its message, flattened to
        /// one line.
        /// </summary>
        public void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return;
            string cmd = line, rest = "";
            int sp = line.IndexOf(' ');
            if (sp > 0) { cmd = line.Substring(0, sp); rest = line.Substring(sp + 1).Trim(); }
            try
            {
                switch (cmd)
                {
                    case "screen": Screen(); break;
                    case "press": Press(rest); break;
                    case "type": TypeText(rest); break;
                    case "slide": Slide(rest); break;
                    case "tap": Tap(rest); break;
                    case "drag": Drag(rest); break;
                    case "wait": Wait(rest); break;
                    case "quit": Quit = true; break;
                    default: Error("unknown command '" + cmd + "' (screen, press, type, slide, tap, drag, wait, quit)"); break;
                }
            }
            catch (CommandError e) { Error(e.Message); }
            catch (Exception e) { Error(cmd + ": " + OneLine(e.GetType().Name + ": " + e.Message)); }
        }

        /// <summary>
        /// Thrown for a misused command; Execute prints its message alone, with no type name.
        /// </summary>
        class CommandError : Exception { public CommandError(string m) : base(m) { } }

        void Error(string message) { output.WriteLine("error: " + message); }

        /// <summary>
        /// "\r\n" is replaced first, so a Windows line break becomes one " / " and not two.
        /// </summary>
        static string OneLine(string s) => s == null ? "" : s.Replace("\r\n", " / ").Replace("\n", " / ").Replace("\r", " / ");

        /// <summary>
        /// The invariant culture makes "0.5" read the same under any system locale;
        /// NumberStyles.Float allows no group separators, so "1,5" or an empty argument throws a
        /// CommandError.
        /// </summary>
        static float Number(string s)
        {
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f))
                throw new CommandError("not a number: '" + s + "'");
            return f;
        }

        // ------------------------------------------------------------------ what is shown

        /// <summary>The screen roots, in the order they are printed.</summary>
        IEnumerable<GameObject> Roots()
        {
            // This order is also the search order for Find and Point. When Point finds two equally
            // ranked objects with the same name, the one under the earlier root wins.
            return new[] { world.Title, world.StageSelect, world.StageDetail, world.GameMain,
                           world.EveryOneMap, world.MapEditor, world.Canvas };
        }

        /// <summary>A UI object whose centre, in pixels from its canvas's centre (rotation ignored), lies outside the 640 x 960 screen (a page slid away).</summary>
        static bool OffScreen(Transform t)
        {
            // Only UI objects can slide away; sprites and other plain transforms, and UI objects
            // with no canvas above them, never count as off screen.
            if (!(t is RectTransform)) return false;
            // p starts in the parent's space, and each step up converts it into the next parent's
            // space through that parent's scale and offset. A page at x 640 directly under a
            // canvas arrives with p.x 640, which is beyond 330, so it is hidden.
            Vector3 p = t.localPosition;
            for (var a = t.parent; a != null; a = a.parent)
            {
                // The limits are half the screen plus 10 pixels: 320 + 10 across and 480 + 10 up
                // and down.
                if (a.GetComponent<Canvas>() != null) return Mathf.Abs(p.x) > 330f || Mathf.Abs(p.y) > 490f;
                p = Vector3.Scale(a.localScale, p) + a.localPosition;
            }
            return false;
        }

        /// <summary>Shown: active, not under a transparent CanvasGroup, not slid off the screen.</summary>
        static bool Hidden(GameObject g)
        {
            var cg = g.GetComponent<CanvasGroup>();
            // Only the object's own group is tested; transparency on an ancestor still hides its
            // children because Walk stops descending at a hidden object. Active state is checked
            // by the callers, not here.
            if (cg != null && cg.alpha <= 0f) return true;
            return OffScreen(g.transform);
        }

        static bool GroupsAllow(Transform t)
        {
            // Starts at the control itself. One CanvasGroup with interactable off, on the control
            // or on any ancestor, locks it.
            for (var a = t; a != null; a = a.parent)
            {
                var cg = a.GetComponent<CanvasGroup>();
                if (cg != null && !cg.interactable) return false;
            }
            return true;
        }

        /// <summary>
        /// A control that fails this test prints "[locked]" in the screen and is refused by Find.
        /// </summary>
        static bool Usable(Selectable s) => s.interactable && s.enabled && GroupsAllow(s.transform);

        static string PathOf(Transform t)
        {
            var parts = new List<string>();
            // The path includes the root's name, for example
            // "GameMain/BattleScreen/RetireWindow/RetireYes".
            for (var a = t; a != null; a = a.parent) parts.Add(a.name);
            parts.Reverse();
            return string.Join("/", parts);
        }

        /// <summary>Every shown object under the roots, depth first.</summary>
        IEnumerable<GameObject> ShownObjects()
        {
            // A root must be active in the hierarchy, so its own parents count too. Below a root,
            // activeSelf is enough, because every ancestor has already passed.
            foreach (var r in Roots())
                if (r.activeInHierarchy && !Hidden(r))
                    foreach (var g in Walk(r.transform)) yield return g;
        }

        static IEnumerable<GameObject> Walk(Transform t)
        {
            // The starting object is yielded unchecked; callers test it before walking.
            yield return t.gameObject;
            foreach (Transform c in t)
                if (c.gameObject.activeSelf && !Hidden(c.gameObject))
                    foreach (var g in Walk(c)) yield return g;
        }

        static bool IsWindow(GameObject g)
        {
            // A canvas is never a window, even when its name contains "Window". Any other object
            // is one when its name contains "Window" in any case or it holds a WindowAnimation or
            // a LoadingManager, so a loading cover like ResultLoading also counts.
            if (g.GetComponent<Canvas>() != null) return false;
            return g.name.IndexOf("Window", StringComparison.OrdinalIgnoreCase) >= 0
                || g.GetComponent<WindowAnimation>() != null || g.GetComponent<LoadingManager>() != null;
        }

        /// <summary>The texts inside a control (its label), shown ones only.</summary>
        static string Label(GameObject g)
        {
            // The button's own Text is skipped and only shown descendants count. A send button
            // with a child text "25%" gets the label "25%"; several texts join as "A | B".
            var texts = new List<string>();
            foreach (var x in Walk(g.transform))
            {
                if (x == g) continue;
                var t = x.GetComponent<Text>();
                if (t != null && t.enabled && !string.IsNullOrEmpty(t.text)) texts.Add(OneLine(t.text));
            }
            return string.Join(" | ", texts);
        }

        /// <summary>
        /// Only active children with an Image count. Each is "on" only when its sprite is the very
        /// star_on object of SpriteData, so any other sprite, or none, prints "off", as in "stars:
        /// StarEasy on, StarNormal off, StarHard off".
        /// </summary>
        string Stars(GameObject stars)
        {
            var parts = new List<string>();
            foreach (Transform c in stars.transform)
            {
                var img = c.GetComponent<Image>();
                if (img == null || !c.gameObject.activeSelf) continue;
                parts.Add(c.name + (img.sprite == world.SpriteData.star_on ? " on" : " off"));
            }
            return "stars: " + string.Join(", ", parts);
        }

        /// <summary>
        /// The header shows the GameData globals and adds "(fading)" while the Fade object is
        /// active in itself.
        /// </summary>
        void Screen()
        {
            var sb = new StringBuilder();
            sb.Append("mode: " + GameData.game_mode + "  coins: " + GameData.coin + "  difficulty: " + GameData.difficulty);
            if (world.Fade.gameObject.activeSelf) sb.Append("  (fading)");
            output.WriteLine(sb.ToString());
            foreach (var r in Roots())
            {
                // A hidden root is left out whole, including its "[name]" line.
                if (!r.activeInHierarchy || Hidden(r)) continue;
                var lines = new List<string>();
                Describe(r.transform, 1, lines, true);
                // Only the battle, stage detail and map editor roots get the map summary after
                // their control lines.
                if (r == world.GameMain || r == world.StageDetail || r == world.MapEditor) Field(r, lines);
                // The shared Canvas root is printed only when something on it produced a line.
                if (lines.Count == 0 && r == world.Canvas) continue;
                output.WriteLine("[" + r.name + "]");
                foreach (var l in lines) output.WriteLine(l);
            }
        }

        /// <summary>
        /// The root itself gives no line. depth counts indentation in pairs of spaces, and children
        /// inherit childDepth.
        /// </summary>
        void Describe(Transform t, int depth, List<string> lines, bool isRoot)
        {
            var g = t.gameObject;
            string pad = new string(' ', depth * 2);
            int childDepth = depth;
            if (!isRoot)
            {
                if (g.GetComponent<HP_Text>() != null) return;   // the building lines below tell the strength
                var button = g.GetComponent<Button>();
                var slider = g.GetComponent<Slider>();
                var input = g.GetComponent<InputField>();
                // A control ends the walk at itself. Its children show only as its label, its star
                // row and its on/off mark.
                if (button != null)
                {
                    var label = Label(g);
                    var stars = t.Find("Stars");
                    string extra = stars != null && stars.gameObject.activeSelf && !Hidden(stars.gameObject) ? "  " + Stars(stars.gameObject) : "";
                    // A skill button's state is read from child 0's Image: "on" when that sprite
                    // is SpriteData.skill_on, otherwise "off".
                    if (g.GetComponent<SkillButton>() != null && t.childCount > 0 && t.GetChild(0).GetComponent<Image>() != null)
                        extra += t.GetChild(0).GetComponent<Image>().sprite == world.SpriteData.skill_on ? "  on" : "  off";
                    lines.Add(pad + "button " + g.name + (label.Length > 0 ? " \"" + label + "\"" : "")
                              + (Usable(button) ? "" : " [locked]") + extra);
                    return;
                }
                if (slider != null)
                {
                    lines.Add(pad + "slider " + g.name + "=" + Fmt(slider.value) + " (" + Fmt(slider.minValue) + ".." + Fmt(slider.maxValue) + ")"
                              + (Usable(slider) ? "" : " [locked]"));
                    return;
                }
                if (input != null)
                {
                    lines.Add(pad + "input " + g.name + "=\"" + OneLine(input.text) + "\"" + (Usable(input) ? "" : " [locked]"));
                    return;
                }
                // A star row that is not inside a button, such as the result window's Stars, is
                // printed on its own line.
                if (g.name == "Stars" && t.GetComponent<RectTransform>() != null)
                {
                    lines.Add(pad + Stars(g));
                    return;
                }
                if (g.GetComponent<TitleController>() != null && g.GetComponent<Image>() != null && g.GetComponent<Image>().sprite != null)
                    lines.Add(pad + "image " + g.name + " " + g.GetComponent<Image>().sprite.name);
                // A text object prints its line, and its children are still walked below.
                var text = g.GetComponent<Text>();
                if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
                    lines.Add(pad + "text " + g.name + " \"" + OneLine(text.text) + "\"");
                // The window line stays at its siblings' depth, and everything inside it is
                // indented one step more.
                if (IsWindow(g))
                {
                    lines.Add(pad + "window " + g.name);
                    childDepth = depth + 1;
                }
            }
            foreach (Transform c in t)
                if (c.gameObject.activeSelf && !Hidden(c.gameObject))
                    Describe(c, childDepth, lines, false);
        }

        /// <summary>
        /// Prints up to two decimals with a dot: 0.5 gives "0.5", 100 gives "100", 1/3 gives
        /// "0.33".
        /// </summary>
        static string Fmt(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>The map of a screen: buildings by tile name with owner and strength, chips by kind, soldiers by owner.</summary>
        void Field(GameObject root, List<string> lines)
        {
            // Sorted dictionaries put the chip kinds and the owners in key order, so two screens
            // of the same state print identically.
            var chips = new SortedDictionary<int, int>();
            var soldiers = new SortedDictionary<string, int>();
            foreach (var g in Walk(root.transform))
            {
                // UI objects, such as HP texts, gauges and canvases, are skipped; the map is made
                // of plain transforms.
                if (g.GetComponent<RectTransform>() != null) continue;
                var tower = g.GetComponent<TowerManager>();
                // MapChipData is only considered on an object that also has a SpriteRenderer.
                var data = g.GetComponent<SpriteRenderer>() != null ? g.GetComponent<MapChipData>() : null;
                var chara = g.GetComponent<CharacterManager>();
                // TowerManager is tested first, so a building in battle prints its live hp rather
                // than its chip data. A chip whose num is below zero is counted neither as a
                // building nor as a chip.
                if (tower != null)
                {
                    var s = "  building " + g.name + " " + tower.owner + " " + Mathf.RoundToInt(tower.hp) + " (max " + Mathf.RoundToInt(tower.max_hp) + ")";
                    if (tower.tower_type != GameManager.TowerType.normal) s += " " + tower.tower_type;
                    // The contest list appears only while the tower is attacked and has at least
                    // one entry in battle_hps.
                    if (tower.is_attacked && tower.battle_hps.Count > 0)
                        s += " contested: " + string.Join(", ", tower.battle_hps.Select(p => p.Key + " " + Mathf.RoundToInt(p.Value)));
                    lines.Add(s);
                }
                else if (data != null && data.num >= 0 && IsBuilding(g))
                {
                    var s = "  building " + g.name + " " + data.owner + " " + data.hp + " (max " + data.max_hp + ")";
                    if (data.tower_type != GameManager.TowerType.normal) s += " " + data.tower_type;
                    lines.Add(s);
                }
                else if (data != null && data.num >= 0)
                {
                    // TryGetValue leaves n at 0 for a new kind, so the first chip of kind 3 stores
                    // 1; the line reads like "chips: 0 x40, 3 x2".
                    chips.TryGetValue(data.num, out var n);
                    chips[data.num] = n + 1;
                }
                else if (chara != null)
                {
                    // Owners are keyed and sorted by their text form.
                    var k = chara.owner.ToString();
                    soldiers.TryGetValue(k, out var n);
                    soldiers[k] = n + 1;
                }
            }
            if (chips.Count > 0) lines.Add("  chips: " + string.Join(", ", chips.Select(p => p.Key + " x" + p.Value)));
            if (soldiers.Count > 0) lines.Add("  soldiers: " + string.Join(", ", soldiers.Select(p => p.Key + " " + p.Value)));
        }

        static bool IsBuilding(GameObject g)
        {
            // NameToLayer returns -1 when no layer has that name, and no object's layer is -1, so
            // the parent's name then decides alone.
            if (g.layer == LayerMask.NameToLayer("Building")) return true;
            var p = g.transform.parent;
            return p != null && (p.name == "BuildParent" || p.name == "Building");
        }

        // ------------------------------------------------------------------ controls

        /// <summary>The shown control of type T named NAME, or at the end of the path NAME ("Window/Button").</summary>
        T Find<T>(string name, string what) where T : Selectable
        {
            // Every shown object of every root is searched, not only the printed ones, so a
            // control inside a button is still found.
            if (string.IsNullOrEmpty(name)) throw new CommandError(what + " name missing");
            var all = new List<T>();
            foreach (var g in ShownObjects())
            {
                var c = g.GetComponent<T>();
                if (c != null) all.Add(c);
            }
            // Matches the exact object name, the full path, or a path ending at a "/" boundary, so
            // "RetireWindow/RetireYes" matches, but "Yes" does not match "RetireYes".
            var byName = all.Where(c => Matches(c.transform, name)).ToList();
            if (byName.Count == 0)
            {
                // The error lists the distinct names of every shown control of this type, to show
                // what could be named instead.
                var shown = string.Join(", ", all.Select(c => c.name).Distinct());
                throw new CommandError("no " + what + " '" + name + "' is shown" + (shown.Length > 0 ? " (shown: " + shown + ")" : ""));
            }
            if (byName.Count > 1)
            {
                // Duplicates are resolved only when exactly one of them is usable; otherwise every
                // path is listed so a longer path can be typed.
                var usable = byName.Where(Usable).ToList();
                if (usable.Count == 1) return usable[0];
                throw new CommandError("several " + what + "s '" + name + "': " + string.Join(", ", byName.Select(c => PathOf(c.transform))) + " (use a path)");
            }
            // A single match that is locked is refused, not pressed.
            if (!Usable(byName[0])) throw new CommandError(what + " '" + name + "' is locked");
            return byName[0];
        }

        static bool Matches(Transform t, string name)
        {
            var path = PathOf(t);
            return t.name == name || path == name || path.EndsWith("/" + name, StringComparison.Ordinal);
        }

        void Press(string name)
        {
            var b = Find<Button>(name, "button");
            // onClick is invoked directly, without pointer events; Find has already checked that
            // the button is usable.
            b.onClick.Invoke();
            EngineLoop.Frame();
        }

        void TypeText(string rest)
        {
            int sp = rest.IndexOf(' ');
            string name = sp < 0 ? rest : rest.Substring(0, sp);
            string text = sp < 0 ? "" : rest.Substring(sp + 1);
            var input = Find<InputField>(name, "input field");
            // The text after the name is kept as typed, inner spaces included; "type Name" alone
            // sets "". onEndEdit is then raised with the new text, as when editing finishes.
            input.text = text;
            input.onEndEdit.Invoke(input.text);
            EngineLoop.Frame();
        }

        void Slide(string rest)
        {
            // Exactly two tokens: the slider's name and its value.
            var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) throw new CommandError("usage: slide NAME VALUE");
            var slider = Find<Slider>(parts[0], "slider");
            // The Slider clamps the value to its range, so "slide Exp 150" on the result's 0..100
            // slider sets 100.
            slider.value = Number(parts[1]);
            EngineLoop.Frame();
        }

        // ------------------------------------------------------------------ touches

        /// <summary>A point of the field: a building or tile by tile name.</summary>
        Vector2 Point(string token)
        {
            GameObject best = null;
            int bestRank = int.MaxValue;
            foreach (var g in ShownObjects())
            {
                // Only non-UI objects whose name is exactly the token count.
                if (g.name != token || g.GetComponent<RectTransform>() != null) continue;
                // a battle's building; the editor's grid tile (its centre also lies on a building
                // placed there); a building of a map; anything that can be touched; the rest
                var col = g.GetComponent<Collider2D>();
                int rank = g.GetComponent<TowerManager>() != null ? 0
                         : col != null && g.layer == LayerMask.NameToLayer("Tiles") ? 1
                         : g.GetComponent<MapChipData>() != null && IsBuilding(g) ? 2
                         : col != null && col.enabled ? 3
                         : 4;
                // The strict comparison keeps the first object found among equal ranks, in root
                // order and depth first.
                if (rank < bestRank) { best = g; bestRank = rank; }
            }
            if (best == null) throw new CommandError("no building or tile '" + token + "' is shown");
            // The world position loses its z here.
            return best.transform.position;
        }

        /// <summary>world = camera + (screen - (320, 480)) / 100 (the 640 x 960 orthographic camera).</summary>
        Vector2 ToScreen(Vector2 p)
        {
            // The camera's z is ignored. With the camera at (0, 0), the point (1.6, -0.32) gives
            // screen (480, 448).
            Vector3 cam = world.Camera.transform.position;
            return new Vector2((p.x - cam.x) * 100f + 320f, (p.y - cam.y) * 100f + 480f);
        }

        void Touch(Vector2 worldPoint, TouchPhase phase, int frames)
        {
            var screen = ToScreen(worldPoint);
            // One touch per frame: the given phase on the first, Stationary on the rest, so Began
            // with 3 frames sends Began, Stationary, Stationary. frames 0 sends nothing.
            for (int i = 0; i < frames; i++)
            {
                EngineLoop.Touch(screen, i == 0 ? phase : TouchPhase.Stationary);
                EngineLoop.Frame();
            }
        }

        /// <summary>
        /// Two numbers are world coordinates, not screen pixels, and go through ToScreen like a
        /// named point. A tap runs three frames: Began, Ended, then one more.
        /// </summary>
        void Tap(string rest)
        {
            var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Vector2 p;
            if (parts.Length == 1) p = Point(parts[0]);
            else if (parts.Length == 2) p = new Vector2(Number(parts[0]), Number(parts[1]));
            else throw new CommandError("usage: tap NAME | tap X Y");
            Touch(p, TouchPhase.Began, 1);
            Touch(p, TouchPhase.Ended, 1);
            EngineLoop.Frame();
        }

        /// <summary>
        /// drag A B ... [hold SECONDS]: begins on A (resting a few frames), moves to each following
        /// point (a few frames each) and ends on the last. "hold SECONDS" rests on the last point
        /// before the release: in swipe mode the share to send rises while the finger rests on the
        /// target (50% for the first 0.8 s, then 38% a second: 100% after about 2.1 s).
        /// </summary>
        void Drag(string rest)
        {
            // "drag A B" runs 3 frames on A, 3 on B, 1 release and 1 more, 8 in all; each further
            // point adds 3.
            var tokens = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            float hold = 0f;
            // "hold" must be the second-to-last token, followed by its seconds; "drag A hold 1 B"
            // is a usage error.
            int h = tokens.IndexOf("hold");
            if (h >= 0)
            {
                if (h != tokens.Count - 2) throw new CommandError("usage: drag A B ... [hold SECONDS]");
                hold = Number(tokens[h + 1]);
                tokens.RemoveRange(h, 2);
            }
            // At least two points must remain once "hold SECONDS" is removed.
            if (tokens.Count < 2) throw new CommandError("usage: drag A B ... [hold SECONDS]");
            var points = tokens.Select(Point).ToList();   // all resolved before the touch begins
            Touch(points[0], TouchPhase.Began, HoldFrames);
            for (int i = 1; i < points.Count; i++) Touch(points[i], TouchPhase.Moved, StepFrames);
            var last = points[points.Count - 1];
            // Seconds are rounded to whole frames. If FrameTime is 1/30 s, hold 1 gives 30 frames,
            // while hold 0.01 or a negative hold gives none, and the drag then releases without
            // resting.
            int holdFrames = Mathf.RoundToInt(hold / EngineLoop.FrameTime);
            if (holdFrames > 0) Touch(last, TouchPhase.Stationary, holdFrames);
            Touch(last, TouchPhase.Ended, 1);
            EngineLoop.Frame();
        }

        void Wait(string rest)
        {
            // Uses the same number rules as the other commands; negative times are refused before
            // any frame runs.
            float s = Number(rest);
            if (s < 0) throw new CommandError("wait: negative time");
            EngineLoop.Run(s);
            // When s rounds to no whole frame, as in "wait 0", Frame is called once after Run,
            // keeping the rule that every acting command runs a frame.
            if (Mathf.RoundToInt(s / EngineLoop.FrameTime) == 0) EngineLoop.Frame();
        }
    }
}
