// Menu jobs, driven from the start as a player would.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test boots a fresh game and drives it with Host.Run commands (wait, click, slide, select,
/// screen); the screen text lists visible labels and sprites as "kind name: value" lines, and the
/// assertions search that text.
/// </summary>
public class MenuTests
{
    static readonly string[] MenuLabels = { "Play", "Options", "Help", "Credits", "Quit" };

    [Fact]
    public void StartShowsTheMainMenu()
    {
        Host host = TestGame.Boot();
        // Waiting a second lets the start sequence build the main menu before the screen is
        // dumped.
        string screen = host.Run("wait 1", "screen");
        foreach (string button in MenuLabels)
            Assert.Contains(": " + button, screen);
    }

    [Fact]
    public void StartSetsUpDefaultsServicesResolutionMusicAndDebugPanel()
    {
        Host host = TestGame.Boot();
        string screen = host.Run("wait 0.1", "screen");
        // The music volume reads back as the text of 0.5, and the fx volume reads back as the
        // float 0.5.
        Assert.Equal(0.5f.ToString(), Game.Blackboard.GetVariable<string>("music_volume"));
        Assert.Equal(0.5f, Game.Blackboard.GetVariable<float>("fx_volume"));
        Assert.Equal(1, Game.Blackboard.GetVariable<int>("quality"));
        Assert.NotNull(Localization.instance.currentLanguage);
        Assert.NotNull(Game.GetService<ActivitiesService>());
        Assert.NotNull(Game.GetService<NGUIService>());
        Assert.Equal(3, Game.GetService<ProfileService>().nLevels);
        Assert.Equal(new[] { 1280, 720 }, new[] { Screen.width, Screen.height });
        // Quality 1 gives fog density 0.0025, the same as choosing Medium in the quality test.
        Assert.Equal(0.0025f, RenderSettings.fogDensity);
        // The SimBus12 object carries both the looping menu music, playing at the default music
        // volume, and the debug panel.
        AudioSource music = GameObject.Find("SimBus12").GetComponent<AudioSource>();
        Assert.True(music.isPlaying && music.loop);
        Assert.Equal("taxi menu rev 4", music.clip.name);
        Assert.Equal(0.5f, music.volume);
        DebugComponent panel = GameObject.Find("SimBus12").GetComponent<DebugComponent>();
        Assert.True(panel.enabled && panel.xOffset == 10 && panel.yOffset == 90);
        // The debug panel's lines show up in the screen dump along with the menu.
        Assert.Contains("gui: StorageService", screen);
        Assert.Contains("Slots: 2", screen);
    }

    [Theory]
    [InlineData("PlayButton", "Select a line")]
    [InlineData("OptionsButton", "Options")]
    [InlineData("HelpButton", "Help")]
    [InlineData("CreditsButton", "Credits")]
    public void MenuButtonOpensItsScreenAndBackReturns(string button, string title)
    {
        Host host = TestGame.Boot();
        // With the Quit label gone, opening a screen hides the main menu instead of layering over
        // it.
        string screen = host.Run("wait 0.1", "click " + button, "wait 0.1", "screen");
        Assert.Contains("label Title: " + title, screen);
        Assert.DoesNotContain("label Label: Quit", screen);
        screen = host.Run("click BackButton", "wait 0.1", "screen");
        Assert.DoesNotContain("Title: " + title, screen);
        foreach (string label in MenuLabels)
            Assert.Contains("label Label: " + label, screen);
        // After going back, a second click finds no BackButton.
        Assert.Equal("not found: BackButton", host.Run("click BackButton"));
        // The menu opens a screen again after one was closed.
        Assert.Contains("label Title: " + title, host.Run("click " + button, "wait 0.1", "screen"));
    }

    [Fact]
    public void LineSelectionListsLinesAndStartsOnlyAnUnlockedOne()
    {
        Host host = TestGame.Boot();
        host.Run("wait 0.1");
        Game.GetService<ProfileService>().NewScore(0, 100, 1);
        string screen = host.Run("click PlayButton", "wait 0.1", "screen");
        // Each row gives the title, difficulty and time: Downtown is Easy at 05:00, and a later
        // line is Hard at 10:00.
        Assert.Contains("label TitleLabel: Downtown\nlabel DifficultyLabel: Difficulty\nlabel DifficultyLabelValue: Easy\n"
            + "label TimeLabel: Time\nlabel TimeLabelValue: 05:00\nlabel TitleLabel: Midtown", screen);
        Assert.Contains("DifficultyLabelValue: Hard\nlabel TimeLabel: Time\nlabel TimeLabelValue: 10:00", screen);
        Assert.Contains("sprite lock: check\nsprite star1: star\nsprite star2: star_gray\nsprite star3: star_gray\n"
            + "sprite BackGround: row\nsprite lock: check\nsprite star1: star_gray\nsprite star2: star_gray\nsprite star3: star_gray\n"
            + "sprite BackGround: row\nsprite lock: lock", screen);
        // NextButton appears only for an unlocked line; selecting the locked Mission_02 highlights
        // its row but still shows no NextButton.
        Assert.Equal("not found: NextButton", host.Run("click NextButton"));
        Assert.Equal("not found: NextButton", host.Run("click Mission_02", "click NextButton"));
        Assert.Contains("sprite BackGround: row_selected", host.Screen());

        int[] loaded = null;
        // The spy records the OnLoadLevel arguments; after Mission_01 and then Mission_00, the
        // last selection counts and the event carries (1, 0).
        Callback<int, int> spy = (level, line) => loaded = new[] { level, line };
        Notifications<int, int>.AddListener("OnLoadLevel", spy);
        // Empty output from Run means all three clicks found their buttons.
        Assert.Equal("", host.Run("click Mission_01", "click Mission_00", "click NextButton"));
        Notifications<int, int>.RemoveListener("OnLoadLevel", spy);
        Assert.Equal(new[] { 1, 0 }, loaded);
        UISlider bar = GameObject.Find("ProgressBar").GetComponent<UISlider>();
        GameObject loadForm = bar.transform.parent.gameObject;
        Assert.Contains("label Title: Loading", host.Screen());
        // Just after the click, the Menu scene is still loaded and the Loading form is shown.
        Assert.Equal("Menu", Application.loadedLevelName);
        float before = bar.sliderValue;
        // Within 0.04 s the slider has moved; by 0.14 s Manhattan has replaced Menu and the form
        // is destroyed, which Unity's == against null reports as true.
        host.Run("wait 0.04");
        Assert.True(bar.sliderValue > before, "the bar follows the load");
        host.Run("wait 0.1");
        Assert.Equal("Manhattan", Application.loadedLevelName);
        Assert.True(loadForm == null, "the loading screen is gone");
        Assert.DoesNotContain("label Title: Select a line", host.Screen());
    }

    [Fact]
    public void OptionsSetVolumesLanguageAndQualityAndSaveThem()
    {
        Host host = TestGame.Boot();
        host.Run("wait 0.1", "click OptionsButton", "wait 0.1");
        // Two extra AudioSources, one under a parent and one at the top level, show that the sound
        // volume reaches every source except the music.
        GameObject speaker = new GameObject("Speaker");
        speaker.transform.parent = new GameObject("Radio").transform;
        AudioSource effects = speaker.AddComponent<AudioSource>();
        AudioSource jukebox = new GameObject("Jukebox").AddComponent<AudioSource>();
        AudioSource music = GameObject.Find("SimBus12").GetComponent<AudioSource>();

        // Each slider writes the blackboard, the live source and slot.000 at once, with no
        // separate save step.
        host.Run("slide Music 0.2");
        Assert.Equal(0.2f, Game.Blackboard.GetVariable<float>("music_volume"));
        Assert.Equal(0.2f, music.volume);
        Assert.Equal(0.2f, ReadSlot().music);
        host.Run("slide Sound 0.3");
        Assert.Equal(0.3f, Game.Blackboard.GetVariable<float>("fx_volume"));
        Assert.Equal(new[] { 0.3f, 0.3f, 0.2f }, new[] { effects.volume, jukebox.volume, music.volume });
        Assert.Equal(0.3f, ReadSlot().fx);

        // Choosing French moves the FlagSelected marker onto the flag, saves the language, and
        // localizes later screens, so the line list shows "Facile".
        host.Run("click FlagFrance");
        Assert.Equal("French", Localization.instance.currentLanguage);
        Assert.Equal(GameObject.Find("FlagFrance").transform.position, GameObject.Find("FlagSelected").transform.position);
        Assert.Equal("French", ReadSlot().language);
        Assert.Contains("DifficultyLabelValue: Facile", host.Run("click BackButton", "click PlayButton", "wait 0.1", "screen"));
    }

    [Fact]
    public void QualityPopupSetsFogFarPlaneCameraEffectsAndLevel()
    {
        Host host = TestGame.Boot();
        // The main camera and both image effects exist before the options open, so the quality
        // popup has something to act on.
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        Camera cam = camera.AddComponent<Camera>();
        DepthOfField34 depth = camera.AddComponent<DepthOfField34>();
        SSAOEffect ssao = camera.AddComponent<SSAOEffect>();
        host.Run("wait 0.1", "click OptionsButton", "wait 0.1");

        // High gives fog 0.0022, far plane 750, both effects on and level 2; Low gives 0.0035,
        // 250, both off and 0; Medium gives 0.0025, 360, depth of field only and 1; each is saved
        // as chosen.
        host.Run("select PopupQuality High");
        Assert.Equal(new object[] { 0.0022f, 750f, true, true, 2, 2 },
            new object[] { RenderSettings.fogDensity, cam.far, depth.enabled, ssao.enabled, QualitySettings.GetQualityLevel(), ReadSlot().quality });
        host.Run("select PopupQuality Low");
        Assert.Equal(new object[] { 0.0035f, 250f, false, false, 0, 0 },
            new object[] { RenderSettings.fogDensity, cam.far, depth.enabled, ssao.enabled, QualitySettings.GetQualityLevel(), ReadSlot().quality });
        host.Run("select PopupQuality Medium");
        Assert.Equal(new object[] { 0.0025f, 360f, true, false, 1, 1 },
            new object[] { RenderSettings.fogDensity, cam.far, depth.enabled, ssao.enabled, QualitySettings.GetQualityLevel(), ReadSlot().quality });
        Assert.Equal(1, Game.Blackboard.GetVariable<int>("quality"));
    }

    [Fact]
    public void HelpPagesForwardAndBack()
    {
        Host host = TestGame.Boot();
        // Page one shows only Next and page two only Prev, and page one's text is gone on page
        // two.
        string page1 = host.Run("wait 0.1", "click HelpButton", "wait 0.1", "screen");
        Assert.Contains("label Text: Follow the arrow", page1);
        Assert.Contains("label Label: Next", page1);
        Assert.DoesNotContain("label Label: Prev", page1);
        string page2 = host.Run("click Next", "screen");
        Assert.Contains("label Text: Drive smoothly", page2);
        Assert.Contains("label Label: Prev", page2);
        Assert.DoesNotContain("label Label: Next", page2);
        Assert.DoesNotContain("Follow the arrow", page2);
        // Next is hidden on page 2, and asking the form for a next page there changes nothing.
        Assert.Equal("not found: Next", host.Run("click Next"));
        ((GUIHelpFormScript)Object.FindObjectOfType(typeof(GUIHelpFormScript))).NextPage();
        // Calling NextPage directly on the last page leaves the dump unchanged, and Prev restores
        // page one exactly.
        Assert.Equal(page2, host.Screen());
        Assert.Equal(page1, host.Run("click Prev", "screen"));
    }

    [Fact]
    public void QuitInTheMainMenuQuits()
    {
        Host host = TestGame.Boot();
        host.Run("wait 0.1");
        Assert.True(host.Running);
        host.Run("click QuitButton");
        Assert.False(host.Running);
        // After QuitButton the host stops running and the engine host records the quit request.
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void ProfileIsSavedToSlotZeroAndReadBackOnTheNextStart()
    {
        Host host = TestGame.Boot();
        host.Run("wait 0.1", "click PlayButton", "wait 0.1");
        Assert.Contains("sprite lock: check\nsprite star1: star_gray\nsprite star2: star_gray\nsprite star3: star_gray\n"
            + "sprite BackGround: row\nsprite lock: lock", host.Screen());
        Slot first = ReadSlot();
        // The first save holds max level 0 and a single line record: number 0, score 0, stars 0.
        Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { first.maxLevel, first.lines[0], first.lines[1], first.lines[2] });
        Assert.Equal(3, first.lines.Length);

        host.Run("click BackButton", "click OptionsButton", "wait 0.1", "slide Music 0.2", "slide Sound 0.3", "select PopupQuality Low");
        Game.GetService<ProfileService>().NewScore(0, 750, 2);
        Game.GetService<ProfileService>().NewScore(0, 500, 1);
        Slot saved = ReadSlot();
        Assert.Equal(new[] { 0, 1, 0, 750, 2, 1, 0, 0 }, new[] { saved.quality, saved.maxLevel }.Concat(saved.lines));

        // With keepProfile the restart keeps slot.000, so the volumes, quality 0, its fog of
        // 0.0035 and the stars are all read back.
        host = TestGame.Boot(keepProfile: true);
        host.Run("wait 0.1");
        Assert.Equal(new[] { 0.2f, 0.3f }, new[] { Game.Blackboard.GetVariable<float>("music_volume"), Game.Blackboard.GetVariable<float>("fx_volume") });
        Assert.Equal(0.2f, GameObject.Find("SimBus12").GetComponent<AudioSource>().volume);
        Assert.Equal(0, Game.Blackboard.GetVariable<int>("quality"));
        Assert.Equal(0.0035f, RenderSettings.fogDensity);
        Assert.Contains("sprite lock: check\nsprite star1: star\nsprite star2: star\nsprite star3: star_gray\n"
            + "sprite BackGround: row\nsprite lock: check\nsprite star1: star_gray\nsprite star2: star_gray\nsprite star3: star_gray\n"
            + "sprite BackGround: row\nsprite lock: lock", host.Run("click PlayButton", "wait 0.1", "screen"));
    }

    [Fact]
    public void ASavedLineMissingFromTheLineDataIsSkippedWithItsScoreAndStars()
    {
        TestGame.Boot();
        using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(TestGame.SaveFolder, "slot.000"))))
        {
            // Language, quality, fx and music volumes, max level, then line 7's record before line 0's.
            writer.Write("English");
            writer.Write(1);
            writer.Write(0.5f);
            writer.Write(0.5f);
            writer.Write(1);
            foreach (int value in new[] { 7, 500, 2, 0, 900, 3 })
                writer.Write(value);
        }
        TestGame.Boot(keepProfile: true).Run("wait 0.1");
        LevelInfo line = Game.GetService<ProfileService>().GetMission(0);
        Assert.Equal(new object[] { 900, 3, false }, new object[] { line.score, line.stars, line.locked });
    }

    class Slot
    {
        public string language;
        public int quality, maxLevel;
        public float fx, music;
        public int[] lines; // number, score, stars of each unlocked line
    }

    /// <summary>
    /// The fixed header is read first, then the rest of the file as 4-byte ints, counted as the
    /// bytes left divided by 4.
    /// </summary>
    static Slot ReadSlot()
    {
        using (BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(TestGame.SaveFolder, "slot.000"))))
        {
            Slot slot = new Slot { language = reader.ReadString(), quality = reader.ReadInt32(), fx = reader.ReadSingle(), music = reader.ReadSingle(), maxLevel = reader.ReadInt32() };
            int[] lines = new int[(reader.BaseStream.Length - reader.BaseStream.Position) / 4];
            for (int i = 0; i < lines.Length; i++)
                lines[i] = reader.ReadInt32();
            slot.lines = lines;
            return slot;
        }
    }
}
