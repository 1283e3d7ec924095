/*
 * Keeps the selected widget visible inside the nearest enclosing UIScrollView during non-touch,
 * non-mouse navigation. Start finds the scroll view and caches transforms. Each Update checks a
 * newly selected object under that scroll view and springs the panel by the offset needed to fit
 * the object's bounds inside the clip area.
 */
using UnityEngine;

public class NGUI_ListKeepSelectedVisible : MonoBehaviour
{
    private GameObject mGO;
    private GameObject lastFollowed;
    private UIScrollView draggablePanel;
    private Transform mTrans;

    void Start()
    {

        mGO = gameObject;
        mTrans = transform;

        Transform t = transform;

        // Checks this object first and then each parent, stopping at the first UIScrollView;
        // draggablePanel stays null if none is found.
        while (t)
        {
            draggablePanel = t.gameObject.GetComponent<UIScrollView>();
            t = t.parent;
            if (draggablePanel)
            {
                break;
            }
        }
    }

    private void Update()
    {

        if (enabled && mGO.activeInHierarchy &&
            UICamera.selectedObject != null &&
            UICamera.selectedObject != lastFollowed)
        {

            if (!UICamera.selectedObject.transform.IsChildOf(draggablePanel.transform))
            {
                return;
            }

            // Returns early for touch and mouse, so only other control schemes move the panel.
            if (UICamera.currentScheme == UICamera.ControlScheme.Touch || UICamera.currentScheme == UICamera.ControlScheme.Mouse)
            {
                return;
            }

            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(draggablePanel.transform, UICamera.selectedObject.transform);

            UIPanel p = draggablePanel.GetComponent<UIPanel>();

            Vector3 offset = p.CalculateConstrainOffset(b.min, b.max, true);

            // Zeroes the offset on the axis the view does not scroll, so the panel moves only
            // along its scroll direction.
            if (draggablePanel.movement == UIScrollView.Movement.Vertical)
            {
                offset.x = 0;
            }
            else if (draggablePanel.movement == UIScrollView.Movement.Horizontal)
            {
                offset.y = 0;
            }

            // Sets lastFollowed only when a move starts, so a selection already in view is checked
            // again on each frame until it needs moving.
            if (offset.sqrMagnitude > 0.000001f)
            {
                SpringPanel.Begin(p.gameObject, p.transform.localPosition + offset, 13f);
                lastFollowed = UICamera.selectedObject;
            }
        }
    }

    public void OnSelect(bool isSelected)
    {

    }


}
