// Stand-in for UnityEngine (Unity engine): immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, Event). Draws nothing; a host presses buttons and types text through GUI.Press/GUI.Type.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class Event
    {
        static Event current_;
        public static Event current { get { return current_ ?? (current_ = GUI.MakeEvent()); } set { current_ = value; } }
        public EventType type = EventType.Repaint;
        public Vector2 mousePosition;
    }

    public class GUIContent
    {
        public string text = "";
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { }
    }

    public class GUIStyle
    {
        public static GUIStyle none { get { return new GUIStyle(); } }
        public string name = "";
        // Unity looks a string style up in the current skin.
        public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle box = new GUIStyle { name = "box" }, button = new GUIStyle { name = "button" }, label = new GUIStyle { name = "label" };
        public GUIStyle textField = new GUIStyle { name = "textfield" }, window = new GUIStyle { name = "window" };
        public GUIStyle FindStyle(string styleName)
        {
            foreach (GUIStyle s in new[] { box, button, label, textField, window })
                if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }
        public GUIStyle GetStyle(string styleName) { return FindStyle(styleName) ?? new GUIStyle { name = styleName }; }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind; internal readonly object value;
        internal GUILayoutOption(string kind, object value) { this.kind = kind; this.value = value; }
    }

    public class GUI
    {
        public delegate void WindowFunction(int id);

        // Inputs queued by the host: 'P' press (by label or control name), 'T' typed text (by
        // control name or by the label before the field).
        class Pending { public char kind; public string key, text; public int age; }
        static readonly List<Pending> pending = new List<Pending>();
        const int MaxAge = 3;
        static string nextControlName;
        // The last label drawn, and per label text how many text fields followed it in this pass.
        static string lastLabel;
        static int fieldNumber;
        static readonly Dictionary<string, int> fieldsAfterLabel = new Dictionary<string, int>();
        static bool inFrame;
        static List<string> labels = new List<string>();
        static GUISkin skin_;

        /// <summary>True once the press queued by the last Press call was delivered to a control.</summary>
        public static bool LastPressConsumed;
        /// <summary>Texts of the buttons, labels and boxes drawn in the last OnGUI pass, "[text]" of each text field and "[on]"/"[off]" of each toggle.</summary>
        public static List<string> LastFrameLabels = new List<string>();

        public static Color color = Color.white, contentColor = Color.white;
        public static bool enabled = true;
        public static int depth;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static GUISkin skin { get { return skin_ ?? (skin_ = ScriptableObject.CreateInstance<GUISkin>()); } set { skin_ = value; } }

        // Hooked in when the stand-in assembly loads; BeginFrame/EndFrame ignore a second wiring.
#pragma warning disable CA2255
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            Engine.BeforeOnGUI += BeginFrame;
            Engine.AfterOnGUI += EndFrame;
        }
#pragma warning restore CA2255

        public static void Press(string label) { LastPressConsumed = false; pending.Add(new Pending { kind = 'P', key = label }); }
        public static void Type(string controlName, string text) { pending.Add(new Pending { kind = 'T', key = controlName, text = text }); }

        internal static Event MakeEvent()
        {
            Vector3 m = Input.mousePosition;
            return new Event { mousePosition = new Vector2(m.x, Screen.height - m.y) };
        }

        /// <summary>Starts an OnGUI pass: sets Event.current. Repeated calls before EndFrame are ignored.</summary>
        public static void BeginFrame()
        {
            if (inFrame) return;
            inFrame = true;
            Event.current = MakeEvent();
            labels = new List<string>();
            nextControlName = null;
            lastLabel = null;
            fieldsAfterLabel.Clear();
        }

        /// <summary>Ends an OnGUI pass: publishes LastFrameLabels and drops inputs left unused for a few passes.</summary>
        public static void EndFrame()
        {
            if (!inFrame) return;
            inFrame = false;
            LastFrameLabels = labels;
            foreach (Pending p in pending) p.age++;
            pending.RemoveAll(p => p.age >= MaxAge);
        }

        static string TakeName() { string n = nextControlName; nextControlName = null; return n; }

        static Pending Take(char kind, string a, string b)
        {
            if (!enabled) return null;
            for (int i = 0; i < pending.Count; i++) {
                Pending p = pending[i];
                bool hit = p.kind == kind && ((a != null && p.key == a) || (b != null && p.key == b));
                if (hit) { pending.RemoveAt(i); return p; }
            }
            return null;
        }

        internal static void Note(string text) { if (!string.IsNullOrEmpty(text)) labels.Add(text); }
        internal static void NoteLabel(string text) { Note(text); lastLabel = text?.Trim(); }

        // A field without a control name is typed into by the label drawn before it: "LABEL" (the first
        // field after that label text in the pass) or "LABEL#N" (the Nth, e.g. a vector's y or a second
        // column's field). Labels may hold spaces, so the key and text that the host split at the first
        // space are joined again and matched as "LABEL TEXT".
        static Pending TakeByLabel()
        {
            if (!enabled || string.IsNullOrEmpty(lastLabel)) return null;
            string numbered = lastLabel + "#" + fieldNumber;
            for (int i = 0; i < pending.Count; i++) {
                Pending p = pending[i];
                if (p.kind != 'T') continue;
                string joined = p.text.Length > 0 ? p.key + " " + p.text : p.key;
                foreach (string id in fieldNumber == 1 ? new[] { lastLabel, numbered } : new[] { numbered }) {
                    if (joined != id && !joined.StartsWith(id + " ")) continue;
                    pending.RemoveAt(i);
                    return new Pending { kind = 'T', key = id, text = joined.Length > id.Length ? joined.Substring(id.Length + 1) : "" };
                }
            }
            return null;
        }

        internal static bool DoButton(string text)
        {
            Note(text);
            // A button without text (an empty picker icon) is pressed by the label drawn before it.
            if (Take('P', string.IsNullOrEmpty(text) ? lastLabel : text, TakeName()) == null) return false;
            LastPressConsumed = true;
            return true;
        }

        internal static bool DoToggle(bool value, string text)
        {
            bool result = DoButton(text) ? !value : value;
            labels.Add(result ? "[on]" : "[off]");
            return result;
        }

        // Text typed for the field being drawn: by its control name, else by the label before it.
        static Pending TakeTyped(string name)
        {
            if (lastLabel != null) {
                fieldsAfterLabel.TryGetValue(lastLabel, out fieldNumber);
                fieldsAfterLabel[lastLabel] = ++fieldNumber;
            }
            return Take('T', name, null) ?? TakeByLabel();
        }

        internal static string DoTextField(string text)
        {
            Pending p = TakeTyped(TakeName());
            string result = p != null ? p.text : text;
            labels.Add("[" + result + "]");
            return result;
        }

        // A slider takes a number typed for it as for a text field.
        internal static float DoSlider(float value)
        {
            Pending p = TakeTyped(TakeName());
            float typed;
            return p != null && float.TryParse(p.text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out typed) ? typed : value;
        }

        public static bool Button(Rect position, string text) { return DoButton(text); }
        public static bool Button(Rect position, string text, GUIStyle style) { return DoButton(text); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return DoButton(content.text); }
        public static void Label(Rect position, string text) { NoteLabel(text); }
        public static void Label(Rect position, string text, GUIStyle style) { NoteLabel(text); }
        public static void Box(Rect position, string text) { Note(text); }
        public static void Box(Rect position, string text, GUIStyle style) { Note(text); }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }

        // Windows are drawn in place so that their controls are reachable in the same pass.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { func(id); return clientRect; }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { func(id); return clientRect; }
        public static void BringWindowToFront(int windowID) { }
        public static void FocusWindow(int windowID) { }
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }

        public static void SetNextControlName(string name) { nextControlName = name; }
        public static void FocusControl(string name) { }
    }

    public class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("MaxWidth", maxWidth); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("ExpandWidth", expand); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption("ExpandHeight", expand); }

        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }

        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.DoButton(text); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoButton(text); }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.DoToggle(value, text); }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.NoteLabel(text); }
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Note(text); }
        public static string TextField(string text, params GUILayoutOption[] options) { return GUI.DoTextField(text); }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return GUI.DoSlider(value); }
        public static float VerticalSlider(float value, float topValue, float bottomValue, params GUILayoutOption[] options) { return GUI.DoSlider(value); }
    }

    public class GUILayoutUtility
    {
        static Rect last = new Rect(0, 0, 100, 20);
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) { return last = new Rect(0, 0, width, height); }
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            float w = 100, h = 20;
            foreach (GUILayoutOption o in options) {
                if (o.kind == "Width") w = (float)o.value;
                if (o.kind == "Height") h = (float)o.value;
            }
            return last = new Rect(0, 0, w, h);
        }
        public static Rect GetLastRect() { return last; }
    }
}
