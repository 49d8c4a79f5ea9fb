/*
 * List row showing one level. Awake caches its sprites and labels by child path, and LoadRow
 * copies the LevelInfo and fills the title, stars, lock icon, difficulty key and time. Start links
 * the row to the LevelsListView on its parent. LoadRow depends on Awake having cached the widgets.
 */
using UnityEngine;

public class LevelListViewRow : ListViewRow {

    public LevelInfo info;
    UISprite uiLocked, uiStar1, uiStar2, uiStar3;
    UILabel uiDifficultyLabel, uiTitleLabel, uiTimeLabel;
    UILocalize uiDifficultyLabelValue;
    UILabel uiTimeLabelValue;    
    
    public void LoadRow(LevelInfo info)
    {
        string star1, star2, star3;

        // Keeps its own copy, so later changes to the caller's object do not alter this row's
        // info.
        this.info = new LevelInfo(info);
        
        uiTitleLabel.text = info.name;
        // Star sprites come from the stars field, not score.
        LevelInfo.GetScorePicsNames(info.stars, out star1, out star2, out star3);

        uiStar1.spriteName = star1;
        uiStar2.spriteName = star2;
        uiStar3.spriteName = star3;

        uiStar1.MarkAsChanged();
        uiStar2.MarkAsChanged();
        uiStar3.MarkAsChanged();

        uiLocked.spriteName = LevelInfo.GetLockSpriteName(info.locked);
        uiLocked.MarkAsChanged();

        // Sets the key on UILocalize, which supplies the translated text.
        uiDifficultyLabelValue.key = LevelInfo.DifficutlyToText(info.difficulty);
        uiTimeLabelValue.text = LevelInfo.GetTimeText(info.time);
    }

	// Use this for initialization
    protected void Awake()
    {
        myTransform = transform;
        uiLocked = myTransform.Find("Pictures/lock").GetComponent<UISprite>();
        uiStar1 = myTransform.Find("Pictures/star1").GetComponent<UISprite>();
        uiStar2 = myTransform.Find("Pictures/star2").GetComponent<UISprite>();
        uiStar3 = myTransform.Find("Pictures/star3").GetComponent<UISprite>();

        uiDifficultyLabel = myTransform.FindChild("Labels/DifficultyLabel").GetComponent<UILabel>();
        uiTitleLabel = myTransform.FindChild("Labels/TitleLabel").GetComponent<UILabel>();
        uiTimeLabel = myTransform.FindChild("Labels/TimeLabel").GetComponent<UILabel>();
        uiTimeLabelValue = myTransform.FindChild("Labels/TimeLabelValue").GetComponent<UILabel>();
        uiDifficultyLabelValue = myTransform.FindChild("Labels/DifficultyLabelValue").GetComponent<UILocalize>();
    }

    protected override void Start()
    {
        base.Start();
        // parentList is the LevelsListView on the direct parent; HighLight calls SelectRow on it.
        parentList = transform.parent.GetComponent<LevelsListView>();
    }
}
