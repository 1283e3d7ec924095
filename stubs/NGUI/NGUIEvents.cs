// Stand-in for NGUI (Tasharen Entertainment's UI toolkit for Unity): events, input and the interactive widgets.
// Values are held and events fire as NGUI fires them; the host drives clicks through UICamera.Click.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    public MonoBehaviour target;
    public string methodName;
    public bool oneShot;
    [NonSerialized] Callback mCallback;

    public EventDelegate(Callback call) { mCallback = call; }
    public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

    public void Execute()
    {
        if (mCallback != null) mCallback();
        else if (target != null && !string.IsNullOrEmpty(methodName))
            target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(target, null);
    }

    bool Matches(Callback call) => mCallback != null && mCallback.Equals(call);

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate d in list.ToArray())
        {
            d.Execute();
            if (d.oneShot) list.Remove(d);
        }
    }

    // Adds the callback unless it is already in the list (as NGUI does).
    public static EventDelegate Add(List<EventDelegate> list, Callback callback) => Add(list, callback, false);
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        foreach (EventDelegate d in list) if (d.Matches(callback)) return d;
        EventDelegate ed = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(ed);
        return ed;
    }

    public static void Set(List<EventDelegate> list, Callback callback)
    {
        list.Clear();
        list.Add(new EventDelegate(callback));
    }

    public static bool Remove(List<EventDelegate> list, Callback callback) => list.RemoveAll(d => d.Matches(callback)) > 0;
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onClick, onSubmit;
    public BoolDelegate onPress, onSelect, onHover;

    void OnClick() { onClick?.Invoke(gameObject); }
    void OnSubmit() { onSubmit?.Invoke(gameObject); }
    void OnPress(bool pressed) { onPress?.Invoke(gameObject, pressed); }
    void OnSelect(bool selected) { onSelect?.Invoke(gameObject, selected); }
    void OnHover(bool isOver) { onHover?.Invoke(gameObject, isOver); }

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
    public static GameObject hoveredObject;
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
    // UIButton, UIToggle and UIEventListener react to the messages. Returns whether it was delivered.
    public static bool Click(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return false;
        Collider col = go.GetComponent<Collider>();
        if (col != null && !col.enabled) return false;
        hoveredObject = go;
        Notify(go, "OnPress", true);
        selectedObject = go;
        Notify(go, "OnPress", false);
        Notify(go, "OnClick", null);
        return true;
    }

    // Host helper, not NGUI's API: submits go's UIInput (Enter) and sends it OnSubmit.
    public static void Submit(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return;
        UIInput input = go.GetComponent<UIInput>();
        if (input != null) input.Submit();
        Notify(go, "OnSubmit", null);
    }
}

public class UIButton : MonoBehaviour
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public Color defaultColor = Color.white;

    // Enabled and, when it has a collider, with the collider on.
    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
            else enabled = value;
        }
    }

    void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); } finally { current = null; }
    }
}

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    bool mValue;

    // Setting a new value fires onChange with current set to this toggle.
    public bool value
    {
        get => mValue;
        set
        {
            if (mValue == value) return;
            mValue = value;
            UIToggle prev = current;
            current = this;
            try { EventDelegate.Execute(onChange); } finally { current = prev; }
        }
    }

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
    public static UIInput current;
    public UILabel label;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    string mValue = "";

    // Setting a new value updates the label and fires onChange with current set.
    public string value
    {
        get => mValue;
        set
        {
            if (value == null) value = "";
            if (mValue == value) return;
            mValue = value;
            if (label != null) label.text = value;
            UIInput prev = current;
            current = this;
            try { EventDelegate.Execute(onChange); } finally { current = prev; }
        }
    }

    public bool isSelected
    {
        get => UICamera.selectedObject == gameObject;
        set { if (value) UICamera.selectedObject = gameObject; else if (isSelected) UICamera.selectedObject = null; }
    }

    // Fires onSubmit with current set (what Enter does in NGUI).
    public void Submit()
    {
        UIInput prev = current;
        current = this;
        try { EventDelegate.Execute(onSubmit); } finally { current = prev; }
    }
}
