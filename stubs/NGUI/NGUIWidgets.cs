// Stand-in for NGUI (Tasharen Entertainment's UI toolkit for Unity): widgets, panels, grids and helpers.
// Widgets only hold their values; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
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
    static readonly Vector4 baseClipRegion = new Vector4(0f, 0f, 300f, 200f); // centre x, y, size x, y
    public Vector2 clipOffset; // moved by SpringPanel

    // Offset that moves the rectangle [min, max] (panel space) inside the clip region.
    // The third argument is not in stock NGUI; without a soft border here it changes nothing.
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max, bool softBorderPadding)
    {
        Vector2 half = new Vector2(baseClipRegion.z, baseClipRegion.w) * 0.5f;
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
    public enum Movement { Horizontal, Vertical }
    public Movement movement = Movement.Horizontal;
}

// NGUI springs the panel over several frames; the stand-in moves it at once.
public static class SpringPanel
{
    public static void Begin(GameObject go, Vector3 pos, float strength)
    {
        Vector3 d = pos - go.transform.localPosition;
        go.transform.localPosition = pos;
        UIPanel p = go.GetComponent<UIPanel>();
        if (p != null) p.clipOffset -= new Vector2(d.x, d.y);
    }
}

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }
    public Arrangement arrangement = Arrangement.Horizontal;
    const float CellWidth = 200f, CellHeight = 200f;

    // Lays the children out in one line of cells, in child order.
    public void Reposition()
    {
        int i = 0;
        foreach (Transform t in transform)
        {
            bool h = arrangement == Arrangement.Horizontal;
            t.localPosition = new Vector3((h ? i : 0) * CellWidth, -(h ? 0 : i) * CellHeight, t.localPosition.z);
            i++;
        }
    }
}

// Base of NGUI's tweens; the stand-in has none that run.
public class UITweener : MonoBehaviour
{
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
}

public static class NGUIMath
{
    const float WidgetSize = 100f;

    // Bounds of the widgets under content (each WidgetSize square, centred on the widget), in relativeTo's space.
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        UIWidget[] ws = content.gameObject.GetComponentsInChildren<UIWidget>();
        Bounds b = new Bounds(relativeTo.InverseTransformPoint(content.position), Vector3.zero);
        bool first = true;
        foreach (UIWidget w in ws)
            for (int i = 0; i < 4; i++)
            {
                Vector3 corner = new Vector3(((i & 1) == 0 ? -0.5f : 0.5f) * WidgetSize, ((i & 2) == 0 ? -0.5f : 0.5f) * WidgetSize, 0f);
                Vector3 p = relativeTo.InverseTransformPoint(w.transform.TransformPoint(corner));
                if (first) { b = new Bounds(p, Vector3.zero); first = false; }
                else b.Encapsulate(p);
            }
        return b;
    }
}
