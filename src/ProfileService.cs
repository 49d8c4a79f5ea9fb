/*
 * Loads the level list from a bundled binary resource, applies saved progress and settings from
 * storage slot 0, and writes them back. Initialize must run before LoadProfile. It creates the
 * StorageService and seeds volumes and quality from the blackboard; the saved slot may then
 * override them. LoadProfile builds levelScores with every level locked, then unlocks the levels
 * listed in the slot. NewScore raises scores, unlocks the next line and saves immediately. Each
 * save rewrites the whole slot in the order LoadProfile reads it, and also stores the current
 * language in the registry, which GetLanguage reads back.
 */
using UnityEngine;
using System;
using System.IO;
using Microsoft.Win32;

public class ProfileService : GameService
{
    #region Services
    #endregion

    #region Fields
    // number of levels
    public int nLevels;

    // Level scores
    public LevelInfo[] levelScores;

    // Audio levels
    public float fxVolume;
    public float musicVolume;

    // Quality
    public SimBus12.QualityLevel quality;

    /// <summary>
    /// Created in Initialize; while it is null, LoadProfile and SaveProfile do nothing.
    /// </summary>
    StorageService storageService;
    #endregion

    #region Properties
    /// <summary>
    /// Highest level index reached. It is -1 until LoadProfile runs and 0 for a fresh profile, and
    /// NewScore keeps it at most nLevels - 1.
    /// </summary>
    public int MaxLevelReached { get; set; }
    #endregion

    #region Initialize/Deinitialize
    public override void Initialize(params object[] parameters)
    {
        Debug.Log("ProfileService::Initialize()");

        // Add comproment StorageService
        storageService = Game.AddService<StorageService>();

        // Marks the profile as not yet loaded; LoadProfile replaces it with the saved value or 0.
        MaxLevelReached = -1;

        // Audio
        musicVolume = Game.Blackboard.GetVariable<float>("music_volume");
        fxVolume = Game.Blackboard.GetVariable<float>("fx_volume");

        // Quality
        quality = (SimBus12.QualityLevel) Game.Blackboard.GetVariable<int>("quality");

        base.Initialize(parameters);
    }

    public override void DeInitialize()
    {
        // Closes slot 0 if a load or save left it open; CloseSlot only touches the stream when one
        // exists.
        base.DeInitialize();
        if (storageService != null)
        {
            storageService.CloseSlot();
        }
    }
    #endregion

    #region Profile stuff
    /// <summary>
    /// Requires Initialize first. If the resource is missing or empty, nothing is parsed and
    /// levelScores keeps its previous contents.
    /// </summary>
    public void LoadProfile()
    {
        if (storageService != null)
        {
            TextAsset res = (TextAsset)Resources.Load("BusLineSettings");
            if (res != null)
            {
                // The resource holds an int level count, then for each level: line number, name,
                // difficulty, time, description, map, bus prefab and traffic multiplier. Strings
                // are length-prefixed, as BinaryReader expects.
                MemoryStream memoryStream = new MemoryStream(res.bytes);
                if (res.bytes.Length > 0)
                {
                    BinaryReader reader = new BinaryReader(memoryStream);

                    nLevels = reader.ReadInt32();
                    // A zero or negative count skips both the level list and the saved slot, but
                    // the notifications below still fire.
                    if (nLevels > 0)
                    {
                        levelScores = new LevelInfo[nLevels];
                        for (int i = 0; i < nLevels; i++)
                        {
                            LevelInfo lInfo = new LevelInfo();
                            lInfo.lineNumber = reader.ReadInt32();
                            lInfo.name = reader.ReadString();
                            lInfo.difficulty = (LevelInfo.DifficultyLevel) reader.ReadInt32();
                            lInfo.time = reader.ReadInt32();
                            lInfo.description = reader.ReadString();
                            lInfo.map = reader.ReadString();
                            lInfo.busPrefab = reader.ReadString();
                            lInfo.globalTrafficMultiplier = reader.ReadSingle();
                            
                            // Every level starts locked with no score; the saved records, or the
                            // fresh-profile branch, then unlock the reached ones.
                            lInfo.locked = true;
                            lInfo.score = 0;
                            lInfo.stars = 0;
                            levelScores[i] = lInfo;
                        }
                        reader.Close();

                        // OpenSlot(0) returns false when the save folder could not be created,
                        // which leaves all levels locked and the defaults in place.
                        if (storageService.OpenSlot(0))
                        {
                            // If there is not profile saved just leave default values
                            if (storageService.SlotLenght > 0)
                            {
                                // The read order must match SaveProfile: language, quality,
                                // effects volume, music volume, MaxLevelReached, then the score
                                // records.
                                string lang = (string)storageService.Read<string>();
                                Localization.instance.currentLanguage = lang;
                                quality = (SimBus12.QualityLevel) (int)storageService.Read<int>();
                                fxVolume = (float)storageService.Read<float>();
                                musicVolume = (float)storageService.Read<float>();
                                // Copies the saved settings into the same blackboard variables
                                // that Initialize and the Save methods read.
                                Game.Blackboard.SetVariable("music_volume", musicVolume.ToString(), true);
                                Game.Blackboard.SetVariable("fx_volume", fxVolume.ToString(), true);
                                Game.Blackboard.SetVariable("quality", ((int)quality).ToString(), true);
                                MaxLevelReached = (int)storageService.Read<int>();
                                // This reads MaxLevelReached+1 records. Score and stars are read
                                // even for a saved line number with no match in levelScores, so
                                // later reads stay aligned.
                                for (int max = 0; max <= MaxLevelReached; max++)
                                {
                                    int levelNumber = (int)storageService.Read<int>();
                                    // Read score & stars
                                    int score = (int)storageService.Read<int>();
                                    int stars = (int)storageService.Read<int>();
                                    for (int i = 0; i < nLevels; i++)
                                    {
                                        // Levels are matched by line number, not by array index.
                                        if (levelScores[i].lineNumber == levelNumber)
                                        {
                                            levelScores[i].score = score;
                                            levelScores[i].stars = stars;
                                            levelScores[i].locked = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            else // Just first line
                            {
                                // An empty slot means a fresh profile, so only the level whose
                                // line number is 0 is unlocked.
                                MaxLevelReached = 0;
                                foreach (LevelInfo line in levelScores)
                                {
                                    if (line.lineNumber == 0)
                                    {
                                        line.score = 0;
                                        line.stars = 0;
                                        line.locked = false;
                                        break;
                                    }
                                }
                            }
                            // Restore previous language
                            Localization.instance.currentLanguage = GetLanguage();
                            // Closing here frees slot 0 for SaveProfile, because OpenSlot refuses
                            // a slot number that is already current.
                            storageService.CloseSlot();
                        }
                    }

                    // Unlock
                    if (nLevels > 1)
                    {
                        // This compares array positions, not line numbers. For example, with 5
                        // levels, index 4 is unlocked when index 3 is unlocked and has at least
                        // one star, even if the slot never listed index 4.
                        if (levelScores[nLevels - 1].locked == true)
                        {
                            if (levelScores[nLevels - 2].locked == false && levelScores[nLevels - 2].stars > 0)
                            {
                                levelScores[nLevels - 1].locked = false;
                            }
                        }
                    }

                    // Init sound volume
                    Notifications<bool>.Invoke("OnVolumeChange", true);
                    // The volume notification fires once with true and once with false, then the
                    // quality notification fires, so listeners receive the values just loaded.
                    Notifications<bool>.Invoke("OnVolumeChange", false);

                    // Init quality
                    Notifications.Invoke("OnQualityChanged");
                }
            }
        }
    }

    /// <summary>
    /// Reads both volumes back from the blackboard, so the new values must already be stored there
    /// before this call.
    /// </summary>
    public void SaveAudioVolume()
    {
        musicVolume = Game.Blackboard.GetVariable<float>("music_volume");
        fxVolume = Game.Blackboard.GetVariable<float>("fx_volume");
        SaveProfile();
    }

    /// <summary>
    /// Reads quality from the blackboard as an int and then saves the whole profile, not only this
    /// field.
    /// </summary>
    public void SaveQuality()
    {
        quality = (SimBus12.QualityLevel) Game.Blackboard.GetVariable<int>("quality");
        SaveProfile();
    }

    /// <summary>
    /// The registry language is written before the slot, even when no storage exists.
    /// </summary>
    public void SaveProfile()
    {
        SetLanguage();
        if (storageService != null)
        {
            if(storageService.OpenSlot(0))
            {
                // SlotClear truncates the file, so bytes left from a longer earlier save never
                // trail the new data.
                storageService.SlotClear();
                storageService.Write(Localization.instance.currentLanguage);
                storageService.Write((int)quality);
                storageService.Write(fxVolume);
                storageService.Write(musicVolume);
                storageService.Write(MaxLevelReached);
                // Only unlocked levels get a record, written in array order as line number, score
                // and stars.
                foreach (LevelInfo line in levelScores)
                {
                    if (line.locked == false)
                    {
                        storageService.Write(line.lineNumber);
                        storageService.Write(line.score);
                        storageService.Write(line.stars);
                    }
                }
                storageService.CloseSlot();
            }
        }
    }

    // Read from registry what language is set
    string GetLanguage() {
        string language = string.Empty;
        // Opens the game's key under the current user read-only. A missing key or value leaves
        // language empty, so the system language is used instead.
        RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\SELLANIA\\NYC Bus Simulator",false);
        if (key != null) {
            object value = key.GetValue("Language");
            key.Close();
            if (value != null) {
                string lang = value.ToString();
                // Codes are matched exactly and case-sensitively; an unknown code also falls
                // through to the system language.
                switch (lang) {
                case "en":
                    language = "English";
                    break;
                case "de":
                    language = "German";
                    break;
                case "fr":
                    language = "French";
                    break;
                case "es":
                    language = "Spanish";
                    break;
                case "po":
                    language = "Polish";
                    break;
                }
            }
        }

        // If no registry key, use the OS one
        if (language == string.Empty) {
            // Application.systemLanguage is an enum, so its name is lower-cased before matching;
            // any language not listed becomes English.
            string lang = Application.systemLanguage.ToString().ToLower();
            switch (lang) {
            case "english":
                language = "English";
                break;
            case "spanish":
                language = "Spanish";
                break;
            case "french":
                language = "French";
                break;
            case "german":
                language = "German";
                break;
            case "polish":
                language = "Polish";
                break;
            default:
                language = "English";
                break;
            }
        }
        return language;
    }
    //Write registry key cu ultima limba aleasa
    void SetLanguage() {
    // Reverses the mapping in GetLanguage; any language name not listed is stored as the English
    // code.
    string lang = "en";
        switch (Localization.instance.currentLanguage) {
        case "English":
            lang = "en";
            break;
        case "German":
            lang = "de";
            break;
        case "French":
            lang = "fr";
            break;
        case "Spanish":
            lang = "es";
            break;
        case "Polish":
            lang = "po";
            break;
        default:
            lang = "en";
            break;
        }

        // OpenSubKey with write access does not create the key. When the key is absent nothing is
        // written, and GetLanguage later falls back to the system language.
        RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\SELLANIA\\NYC Bus Simulator",true);
        if (key != null) {
            key.SetValue("Language", lang);
            key.Close();
        }
    }

    //Save new score
    public void NewScore(int number, int score, int stars) {
        // Before LoadProfile has built levelScores this does nothing, not even a save.
        if (levelScores != null) {
            foreach (LevelInfo line in levelScores) {
                if (line.lineNumber == number) {
                    // Score and stars are kept as separate maxima: a saved 900 with 2 stars
                    // followed by a run of 700 with 3 stars becomes 900 with 3.
                    line.score = score > line.score ? score : line.score;
                    line.stars = stars > line.stars ? stars : line.stars;
                }
                // Any run with at least one star unlocks the level whose line number is one
                // higher, if such a level exists.
                if (line.lineNumber == (number+1) && stars > 0) {
                    line.locked = false;
                }
            }
            if (stars > 0) {
                MaxLevelReached = (number+1) > MaxLevelReached ? (number + 1) : MaxLevelReached;
                if (MaxLevelReached >= nLevels) {
                    MaxLevelReached = nLevels-1;
                }
            }
            // Saves even when nothing improved.
            SaveProfile();
        }
    }

    //Return mission information
    public LevelInfo GetMission(int missionNumber) {
        // Returns the stored LevelInfo object itself, so a caller's changes show up in levelScores
        // and in the next save. Returns null when nothing is loaded or no line number matches.
        if (levelScores != null) {
            foreach (LevelInfo line in levelScores) {
                if (line.lineNumber == missionNumber) {
                    return line;
                }
            }
        }
        return null;
    }
    #endregion
}
