// Stand-in for cInput (Roidz' key-rebinding input manager for Unity): named actions bound to a primary and a
// secondary KeyCode, axes made of two actions, rebinding by scanning for the next key, bindings kept in PlayerPrefs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class cInput
{
    const string PrefsPrefix = "cInput_";
    static readonly Dictionary<string, KeyCode[]> defaults = new Dictionary<string, KeyCode[]>();
    static readonly Dictionary<string, KeyCode[]> keys = new Dictionary<string, KeyCode[]>();
    static readonly Dictionary<string, string[]> axes = new Dictionary<string, string[]>();
    static readonly HashSet<KeyCode> forbidden = new HashSet<KeyCode>();
    static string scanAction;
    static int scanIndex, scanStartFrame;
    static ScanHost host;

    // True while ChangeKey waits for a key.
    public static bool scanning => scanAction != null;

    // Defines an action with its default keys (names of KeyCodes, e.g. "LeftArrow"); a binding saved
    // in PlayerPrefs by an earlier rebinding wins over the defaults.
    public static void SetKey(string action, string primary, string secondary = "None")
    {
        KeyCode[] def = { Parse(primary), Parse(secondary) };
        defaults[action] = def;
        string saved = PlayerPrefs.GetString(PrefsPrefix + action, "");
        string[] parts = saved.Split(',');
        keys[action] = parts.Length == 2 ? new[] { Parse(parts[0]), Parse(parts[1]) } : (KeyCode[])def.Clone();
    }

    public static void SetAxis(string axis, string negativeAction, string positiveAction)
    {
        axes[axis] = new[] { negativeAction, positiveAction };
    }

    public static bool IsKeyDefined(string action) => keys.ContainsKey(action);

    public static bool GetButton(string action) => Any(action, Input.GetKey);
    public static bool GetButtonDown(string action) => Any(action, Input.GetKeyDown);
    public static bool GetButtonUp(string action) => Any(action, Input.GetKeyUp);
    public static bool GetKeyUp(string action) => Any(action, Input.GetKeyUp);

    // -1, 0 or 1 from the axis's negative and positive actions.
    public static float GetAxis(string axis)
    {
        if (!axes.TryGetValue(axis, out string[] a)) return 0f;
        return (GetButton(a[1]) ? 1f : 0f) - (GetButton(a[0]) ? 1f : 0f);
    }

    // index 0: the action's name, 1: primary key, 2: secondary key ("None" when unbound).
    public static string GetText(string action, int index)
    {
        if (index == 0) return action;
        return keys.TryGetValue(action, out KeyCode[] k) ? k[index - 1].ToString() : "None";
    }

    // Starts scanning: the next key pressed from the following frame on becomes the binding
    // (index 1 primary, 2 secondary) and is saved.
    public static void ChangeKey(string action, int index)
    {
        scanAction = action;
        scanIndex = index;
        scanStartFrame = Time.frameCount;
        if (host == null) host = new GameObject("cInput").AddComponent<ScanHost>();
    }

    public static void ForbidKey(KeyCode key) => forbidden.Add(key);
    public static void UnforbidKey(KeyCode key) => forbidden.Remove(key);

    // Restores every action's default keys and forgets the saved bindings.
    public static void ResetInputs()
    {
        scanAction = null;
        foreach (KeyValuePair<string, KeyCode[]> d in defaults)
        {
            keys[d.Key] = (KeyCode[])d.Value.Clone();
            PlayerPrefs.DeleteKey(PrefsPrefix + d.Key);
        }
        PlayerPrefs.Save();
    }

    static bool Any(string action, Func<KeyCode, bool> test)
    {
        if (!keys.TryGetValue(action, out KeyCode[] k)) return false;
        return (k[0] != KeyCode.None && test(k[0])) || (k[1] != KeyCode.None && test(k[1]));
    }

    static KeyCode Parse(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name);

    static void Scan()
    {
        if (scanAction == null || Time.frameCount <= scanStartFrame) return;
        foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
        {
            if (k == KeyCode.None || forbidden.Contains(k) || !Input.GetKeyDown(k)) continue;
            KeyCode[] b = keys[scanAction];
            b[scanIndex - 1] = k;
            PlayerPrefs.SetString(PrefsPrefix + scanAction, b[0] + "," + b[1]);
            PlayerPrefs.Save();
            scanAction = null;
            return;
        }
    }

    // Hidden object whose Update polls the keys while scanning.
    class ScanHost : MonoBehaviour
    {
        void Awake() { gameObject.hideFlags = HideFlags.HideAndDontSave; }
        void Update() { Scan(); }
    }
}
