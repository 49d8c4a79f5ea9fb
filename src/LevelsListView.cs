/*
 * List of level rows laid out by a UITable. AddMission creates and fills one row per level.
 * Selecting a row also sends that row's LevelInfo out as OnLoadLevelInfo.
 */
using UnityEngine;

public class LevelsListView : GenericListView {
    

    UITable uiTable;

    protected override void Start()
    {
       base.Start();
       uiTable = gameObject.GetComponent<UITable>();
       rowSelected = null;
       // Asks the table to lay out the rows added so far.
       uiTable.repositionNow = true;
    }  

    public void AddMission(LevelInfo info)
    {
        GameObject objColumn = NGUITools.AddChild(gameObject, ListViewRowPrefab);
        // Two-digit name, e.g. lineNumber 7 gives Mission_07.
        string num = info.lineNumber.ToString("00");
        objColumn.name = "Mission_" + num;
        LevelListViewRow rowClickable = objColumn.GetComponent<LevelListViewRow>();
        rowClickable.LoadRow(info);
    }

    public override void SelectRow(ListViewRow row)
    {
        base.SelectRow(row);
        // The cast requires every row in this list to be a LevelListViewRow.
        Notifications<LevelInfo>.Invoke("OnLoadLevelInfo", ((LevelListViewRow)row).info );
    }
}
