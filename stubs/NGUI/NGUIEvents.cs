// Stand-in for NGUI (Tasharen Entertainment's UI toolkit for Unity): events, input and the interactive widgets.
// Values are held and events fire as NGUI fires them; the host drives clicks through UICamera.Click.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback mCallback;

    public EventDelegate(Callback call) { mCallback = call; }

    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate d in list.ToArray()) d.mCallback();
    }

    // Adds the callback unless it is already in the list (as NGUI does).
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        foreach (EventDelegate d in list) if (d.mCallback.Equals(callback)) return d;
        EventDelegate ed = new EventDelegate(callback);
        list.Add(ed);
        return ed;
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onClick;
    public BoolDelegate onPress;

    void OnClick() { onClick?.Invoke(gameObject); }
    void OnPress(bool pressed) { onPress?.Invoke(gameObject, pressed); }

    // Returns the listener on go, adding one if there is none.
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener l = go.GetComponent<UIEventListener>();
        if (l == null) l = go.AddComponent<UIEventListener>();
        return l;
    }
}

public class UICamera : MonoBehaviour
{
    public enum ControlScheme { Mouse, Touch, Controller }

    public static ControlScheme currentScheme = ControlScheme.Mouse;
    // Not in stock NGUI: the game sets it while the splash shows. It would block the controller's
    // navigation, which the stand-in doesn't have, so it is only held: the sign-in dialog opens
    // during the splash and takes clicks.
    public static bool disableInput;

    static GameObject mSelected;

    // Changing the selection sends OnSelect(false) to the old object and OnSelect(true) to the new one.
    public static GameObject selectedObject
    {
        get => mSelected;
        set
        {
            if (mSelected == value) return;
            GameObject old = mSelected;
            mSelected = value;
            Notify(old, "OnSelect", false);
            Notify(value, "OnSelect", true);
        }
    }

    // True while a text input is selected.
    public static bool inputHasFocus => mSelected != null && mSelected.activeInHierarchy && mSelected.GetComponent<UIInput>() != null;

    static void Notify(GameObject go, string msg, object arg)
    {
        if (go == null || !go.activeInHierarchy) return;
        if (arg == null) go.SendMessage(msg, SendMessageOptions.DontRequireReceiver);
        else go.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
    }

    // Host helper, not NGUI's API: a mouse click on go (press, select, release, click), as NGUI would
    // deliver it. Ignored while go is inactive or its collider is disabled.
    // UIButton, UIToggle and UIEventListener react to the messages.
    public static void Click(GameObject go)
    {
        if (!go.activeInHierarchy) return;
        Collider col = go.GetComponent<Collider>();
        if (col != null && !col.enabled) return;
        Notify(go, "OnPress", true);
        selectedObject = go;
        Notify(go, "OnPress", false);
        Notify(go, "OnClick", null);
    }
}

public class UIButton : MonoBehaviour
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();

    // Only while enabled and, when it has a collider, with the collider on.
    void OnClick()
    {
        Collider col = GetComponent<Collider>();
        if (current != null || !enabled || (col != null && !col.enabled)) return;
        current = this;
        try { EventDelegate.Execute(onClick); } finally { current = null; }
    }
}

public class UIToggle : MonoBehaviour
{
    public bool value;

    void OnClick() { if (enabled) value = !value; }
}

public class UIProgressBar : MonoBehaviour
{
    public static UIProgressBar current;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public int numberOfSteps;
    float mValue = 1f;

    // 0..1, snapped to numberOfSteps when there are more than one. A change fires onChange with current set.
    public float value
    {
        get => numberOfSteps > 1 ? Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : mValue;
        set
        {
            float before = this.value;
            mValue = Mathf.Clamp01(value);
            if (before == this.value || current != null) return;
            current = this;
            try { EventDelegate.Execute(onChange); } finally { current = null; }
        }
    }
}

public class UISlider : UIProgressBar
{
}

public class UIInput : MonoBehaviour
{
    public UILabel label;
    string mValue = "";

    // Setting a new value shows it in the label.
    public string value
    {
        get => mValue;
        set
        {
            if (value == null) value = "";
            if (mValue == value) return;
            mValue = value;
            if (label != null) label.text = value;
        }
    }
}
