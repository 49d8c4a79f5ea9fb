// Boots the game as the start program does and drives it with the same typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
    public static readonly string Root = FindRoot();
    public static readonly string DataPath = Path.Combine(Root, "Assets");
    public static readonly string ScenesFolder = Path.Combine(Root, "tests", "Scenes");
    public static readonly string SaveFolder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "My Games", "Simbus12", "Saves");

    /// <summary>
    /// Starts the program; without a kept profile the save folder is emptied first.
    /// </summary>
    public static Host Boot(bool keepProfile = false, string scenes = "City")
    {
        if (!keepProfile && Directory.Exists(SaveFolder))
            Directory.Delete(SaveFolder, true);
        return new Host(DataPath, Path.Combine(ScenesFolder, scenes));
    }

    /// <summary>
    /// Starts the program and goes to the city with line 0, as a player does from the main menu.
    /// </summary>
    public static Host City(string scenes = "City")
    {
        Host host = Boot(scenes: scenes);
        host.Run("wait 1", "click PlayButton", "wait 1", "click Mission_00", "click NextButton", "wait 1");
        return host;
    }

    /// <summary>
    /// Runs the commands one after another and gives back all they printed, one line each.
    /// </summary>
    public static string Run(this Host host, params string[] commands)
    {
        List<string> printed = new List<string>();
        foreach (string command in commands)
            printed.AddRange(host.Execute(command));
        return string.Join("\n", printed.ToArray());
    }

    public static string Screen(this Host host)
    {
        return host.Run("screen");
    }

    static string FindRoot([CallerFilePath] string thisFile = "")
    {
        return Path.GetDirectoryName(Path.GetDirectoryName(thisFile));
    }
}
