/*
 * Base list view that keeps track of one selected row and unselects the old row when a different
 * one is selected. Subclasses extend Start and SelectRow.
 */
using UnityEngine;

public class GenericListView : MonoBehaviour {

    public GameObject ListViewRowPrefab;
    public GameObject draggablePanelObject;

    protected Transform myTransform;
    protected UIDraggablePanel draggablePanel;
    protected ListViewRow rowSelected;

	// Use this for initialization
	protected virtual void Start () {
        myTransform = transform;
        draggablePanel = draggablePanelObject.GetComponent<UIDraggablePanel>();
	}

    public virtual void SelectRow(ListViewRow row)
    {
        // Selecting the row already selected leaves it alone; with no earlier row nothing is
        // unselected.
        if (rowSelected != null && rowSelected != row)
        {
            rowSelected.UnSelect();
        }
        rowSelected = row;
    }
	
}
