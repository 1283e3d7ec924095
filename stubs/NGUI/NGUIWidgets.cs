// Stand-in for NGUI (Tasharen Entertainment's UI toolkit for Unity): widgets, panels, grids and helpers.
// Widgets only hold their values; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int width = 100, height = 100, depth;
    public float alpha { get => color.a; set { Color c = color; c.a = value; color = c; } }
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

// Buttons may carry one; it only links neighbours for key navigation.
public class UIKeyNavigation : MonoBehaviour
{
    public GameObject onUp, onDown, onLeft, onRight;
}

public class UIPanel : MonoBehaviour
{
    public float alpha = 1f;
    public int depth;
    public Vector4 baseClipRegion = new Vector4(0f, 0f, 300f, 200f); // centre x, y, size x, y
    public Vector2 clipOffset;
    public Vector2 clipSoftness;

    // Offset that moves the rectangle [min, max] (panel space) inside the clip region.
    // The third argument is not in stock NGUI; here it shrinks the region by the soft border.
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max, bool softBorderPadding)
    {
        Vector2 half = new Vector2(baseClipRegion.z, baseClipRegion.w) * 0.5f;
        if (softBorderPadding) half -= clipSoftness;
        Vector2 c = new Vector2(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y);
        return new Vector3(Fit(min.x, max.x, c.x - half.x, c.x + half.x), Fit(min.y, max.y, c.y - half.y, c.y + half.y), 0f);
    }

    static float Fit(float min, float max, float areaMin, float areaMax)
    {
        if (max - min > areaMax - areaMin) return areaMax - max; // too big: align the far edge
        if (min < areaMin) return areaMin - min;
        if (max > areaMax) return areaMax - max;
        return 0f;
    }
}

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
    public Movement movement = Movement.Horizontal;
    Vector3 mStartPos;

    public UIPanel panel => GetComponent<UIPanel>();

    void Awake() { mStartPos = transform.localPosition; }

    // Scrolls back to where the view started.
    public void ResetPosition()
    {
        Vector3 d = transform.localPosition - mStartPos;
        transform.localPosition = mStartPos;
        UIPanel p = panel;
        if (p != null) p.clipOffset += new Vector2(d.x, d.y);
    }
}

// NGUI springs the panel over several frames; the stand-in moves it at once.
public class SpringPanel : MonoBehaviour
{
    public Vector3 target;
    public float strength = 10f;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        Vector3 d = pos - go.transform.localPosition;
        go.transform.localPosition = pos;
        UIPanel p = go.GetComponent<UIPanel>();
        if (p != null) p.clipOffset -= new Vector2(d.x, d.y);
        return sp;
    }
}

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }
    public Arrangement arrangement = Arrangement.Horizontal;
    public float cellWidth = 200f, cellHeight = 200f;
    public int maxPerLine;
    public bool hideInactive;

    // Lays the children out in cells, in child order.
    public void Reposition()
    {
        int i = 0;
        foreach (Transform t in transform)
        {
            if (hideInactive && !t.gameObject.activeSelf) continue;
            int line = maxPerLine > 0 ? i / maxPerLine : 0;
            int cell = maxPerLine > 0 ? i % maxPerLine : i;
            bool h = arrangement == Arrangement.Horizontal;
            t.localPosition = new Vector3((h ? cell : line) * cellWidth, -(h ? line : cell) * cellHeight, t.localPosition.z);
            i++;
        }
    }
}

// Base of NGUI's tweens. The stand-in has no time-based animation: Play applies the end value at once.
public class UITweener : MonoBehaviour
{
    public float duration = 1f, delay;
    public float tweenFactor;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    public void PlayForward() => Play(true);
    public void PlayReverse() => Play(false);

    public void Play(bool forward)
    {
        enabled = true;
        tweenFactor = forward ? 1f : 0f;
        OnUpdate(tweenFactor, true);
        EventDelegate.Execute(onFinished);
    }

    public void ResetToBeginning()
    {
        tweenFactor = 0f;
        OnUpdate(0f, false);
    }

    protected virtual void OnUpdate(float factor, bool isFinished) { }
}

public static class NGUITools
{
    // Instantiates the prefab under the parent, with an identity local transform and the parent's layer.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        Transform t = go.transform;
        t.SetParent(parent.transform, false);
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
        return go;
    }

    public static void SetActive(GameObject go, bool state) { if (go != null) go.SetActive(state); }
    public static bool GetActive(GameObject go) => go != null && go.activeInHierarchy;
}

public static class NGUIMath
{
    // Bounds of the widgets under content (width x height, centred on each widget), in relativeTo's space.
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        UIWidget[] ws = content.gameObject.GetComponentsInChildren<UIWidget>();
        Bounds b = new Bounds(relativeTo.InverseTransformPoint(content.position), Vector3.zero);
        bool first = true;
        foreach (UIWidget w in ws)
            for (int i = 0; i < 4; i++)
            {
                Vector3 corner = new Vector3(((i & 1) == 0 ? -0.5f : 0.5f) * w.width, ((i & 2) == 0 ? -0.5f : 0.5f) * w.height, 0f);
                Vector3 p = relativeTo.InverseTransformPoint(w.transform.TransformPoint(corner));
                if (first) { b = new Bounds(p, Vector3.zero); first = false; }
                else b.Encapsulate(p);
            }
        return b;
    }
}
