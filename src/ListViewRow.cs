/*
 * Selectable list row built on MouseControl. A press records the pressed state; the release paints
 * the target sprite and selects this row in its parent list, unless a drag came between them.
 * Toggle rows flip on each press; plain rows are set pressed.
 */
using UnityEngine;

public class ListViewRow : MouseControl {

    protected GenericListView parentList;
    public UISprite target;
    public string normalSprite;
    public string pressedSprite;
    public bool isToogle = false;

    protected bool bPressed;
    protected bool bDrag;

    protected override void Start()
    {
        base.Start();

        bPressed = false;

        target.spriteName = normalSprite;
        target.MakePixelPerfect();
        target.MarkAsChanged();
    }

    public void SetActiveContent(bool bActive)
    {
        // Every child except the one named BackGround is switched on or off.
        int numHijos = transform.GetChildCount();
        for (int i = 0; i < numHijos; ++i)
        {
            GameObject child = transform.GetChild(i).gameObject;
            if (child.name != "BackGround")
            child.SetActiveRecursively(bActive);
        }
    }

    public void UnSelect()
    {
        target.spriteName = normalSprite;
        target.color = Color.white;
        target.MakePixelPerfect();
        target.MarkAsChanged();
    }

    /// <summary>
    /// Local state is updated before the base call sends the event to the activity.
    /// </summary>
    protected override void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            SavePress();
        }
        else
        {
            HighLight();
        }
        
        base.OnPress(isPressed);
    }

    protected override void OnHover(bool isOver)
    {
        base.OnHover(isOver);
    }

    /// <summary>
    /// Undoes the press once, so a drag leaves a toggle row as it was drawn and a plain row unpressed.
    /// </summary>
    protected override void OnDrag(Vector2 delta)
    {
        if (!bDrag)
            bPressed = isToogle && !bPressed;
        // Set after the first drag message, so later drag messages leave bPressed alone.
        bDrag = true;
    }

    void SavePress()
    {
        if(isToogle)
        {
            bPressed = !bPressed;
        }
        else
        {
            bPressed = true;
        }
    }

    void HighLight()
    {
        if (!bDrag)
        {
            // Pressed uses pressedSprite tinted red; otherwise normalSprite in white.
            target.spriteName = bPressed ? pressedSprite : normalSprite;
            target.color = bPressed ? Color.red : Color.white;
            target.MakePixelPerfect();
            target.MarkAsChanged();
            parentList.SelectRow(this);
        }
        // Cleared on each release, so the next press starts without a drag.
        bDrag = false;
    }

}
