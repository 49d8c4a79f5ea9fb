/*
 * Plain data record for one level, with static helpers that turn its fields into display values:
 * localization keys for difficulty, sprite names for the lock and stars, and an mm:ss time string.
 * The copy constructor copies each field one by one, so any new field must be added there too.
 */
using UnityEngine;

public class LevelInfo
{
    const string starPicName = "star";
    const string starGrayPicName = "star_gray";
    const string lockOpenPic = "check";
    const string lockClosedPic = "lock";
	
    public int lineNumber;
    public string name;
    public int score;
    public int stars;
    public float time;
    public DifficultyLevel difficulty;
    public bool locked;
    public string map;
    public string description;
    public string busPrefab;
    public float globalTrafficMultiplier;

    public enum DifficultyLevel
    {
        Low,
        Medium,
        High
    }

    public LevelInfo()
    {
    }

    public LevelInfo(LevelInfo info)
    {
        this.lineNumber = info.lineNumber;
        this.name = info.name;
        this.score = info.score;
        this.stars = info.stars;
        this.time = info.time;
        this.difficulty = info.difficulty;
        this.locked = info.locked;
        this.map = info.map;
        this.description = info.description;
        this.busPrefab = info.busPrefab;
        this.globalTrafficMultiplier = info.globalTrafficMultiplier;
    }
	
    /// <summary>
    /// Returns a localization key, not display text; a value outside the three members gives an
    /// empty string.
    /// </summary>
    public static string  DifficutlyToText(DifficultyLevel d)
    {
        string retValue = string.Empty;
       
        switch (d)
        {
            case DifficultyLevel.Low: retValue = "ID_DIFF_002"; break;
            case DifficultyLevel.Medium: retValue = "ID_DIFF_003"; break;
            case DifficultyLevel.High: retValue = "ID_DIFF_004"; break;
        }

        return retValue;
    }

    public static string GetLockSpriteName(bool locked)
    {
        // Named constants serve as case labels, since a bool switch needs constant cases.
        const bool LOCKED = true; const bool UNLOCKED = false;
        string retValue = string.Empty;

        switch (locked)
        {
            case UNLOCKED: retValue = lockOpenPic; break;
            case LOCKED: retValue = lockClosedPic; break;
        }

        return retValue;
    }

    public static string GetTimeText(float t)
    {
        // Whole minutes and leftover whole seconds, e.g. t = 125.7 gives 2 and 5, shown as
        // "02:05".
        int minutes = (int)(t / 60.0f);
        int seconds = (int)(t % 60.0f);
        return minutes.ToString("00")+":"+seconds.ToString("00");
    }

    /// <summary>
    /// Score 0 to 3 lights that many stars from the left, e.g. 2 gives star, star, star_gray. Any
    /// other value leaves all three names empty.
    /// </summary>
    public static void GetScorePicsNames(int score, out string starPic1, out string starPic2, out string starPic3)
    {
        starPic1 = string.Empty;
        starPic2 = string.Empty;
        starPic3 = string.Empty;

        switch (score)
        {
            case 0:
                starPic1 = starGrayPicName;
                starPic2 = starGrayPicName;
                starPic3 = starGrayPicName;
                break;
            case 1:
                starPic1 = starPicName;
                starPic2 = starGrayPicName;
                starPic3 = starGrayPicName;
                break;
            case 2:
                starPic1 = starPicName;
                starPic2 = starPicName;
                starPic3 = starGrayPicName;
                break;
            case 3:
                starPic1 = starPicName;
                starPic2 = starPicName;
                starPic3 = starPicName;
                break;
        }
    }
}
