// The start program: does the Unity player's part for the game's scripts. It makes the first
// scene, Menu, with one object holding SimBus12, steps frames and reads typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class Host
{
    /// <summary>
    /// The scenes folder is set before Start loads "Menu", and one Step runs after the SimBus12
    /// object is added, so a frame has passed before the first command is read.
    /// </summary>
    public Host(string dataPath, string scenesFolder)
    {
        EngineHost.ScenesFolder = scenesFolder;
        EngineHost.Start(dataPath, "Menu");
        new GameObject("SimBus12").AddComponent<SimBus12>();
        EngineHost.Step();
    }

    /// <summary>
    /// Main's read loop stops once this turns false.
    /// </summary>
    public bool Running
    {
        get { return !EngineHost.QuitRequested; }
    }

    /// <summary>
    /// Runs one typed command and gives back what it prints.
    /// </summary>
    public List<string> Execute(string line)
    {
        List<string> output = new List<string>();
        // Splits off only the command word: "slide Music volume 0.5" gives "slide" and "Music
        // volume 0.5".
        string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return output;
        string argument = words.Length > 1 ? words[1].Trim() : "";
        // Name and value split at the last space, so a name may hold spaces: that argument gives
        // "Music volume" and "0.5"; with no space the value is empty.
        int lastSpace = argument.LastIndexOf(' ');
        string name = lastSpace < 0 ? argument : argument.Substring(0, lastSpace);
        string value = lastSpace < 0 ? "" : argument.Substring(lastSpace + 1);
        bool found = true;
        switch (words[0])
        {
            case "click":
                found = UICamera.Click(argument);
                break;
            case "slide":
                found = UICamera.Slide(name, ParseFloat(value));
                break;
            case "select":
                // Select splits at the first space instead: "select Quality High Detail" gives
                // "Quality" and "High Detail".
                string[] parts = argument.Split(new[] { ' ' }, 2);
                found = UICamera.Select(parts[0], parts.Length > 1 ? parts[1] : "");
                break;
            case "press":
                // The button is down for exactly one Step and then released; the Step at the end
                // adds a frame with it up.
                Input.SetButton(argument, true);
                EngineHost.Step();
                Input.SetButton(argument, false);
                break;
            case "hold":
                Input.SetButton(argument, true);
                break;
            case "release":
                Input.SetButton(argument, false);
                break;
            case "axis":
                Input.SetAxis(name, ParseFloat(value));
                break;
            // Returns before the closing Step, so no extra frame follows the waited time.
            case "wait":
                EngineHost.Run(ParseFloat(argument));
                return output;
            case "screen":
                output.AddRange(UICamera.DescribeScreen());
                return output;
            case "quit":
                Application.Quit();
                return output;
            default:
                output.Add("unknown command: " + words[0]);
                return output;
        }
        // found stays true for the input commands, which report nothing.
        if (!found)
            output.Add("not found: " + argument);
        EngineHost.Step();
        return output;
    }

    /// <summary>
    /// The invariant culture reads "0.5" whatever the machine's locale; an empty or non-numeric
    /// text, as in "slide Volume", throws FormatException.
    /// </summary>
    static float ParseFloat(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    public static void Main(string[] args)
    {
        string dataPath = Path.GetFullPath("Assets");
        string scenesFolder = args.Length > 0 ? Path.GetFullPath(args[0]) : null;
        Host host = new Host(dataPath, scenesFolder);
        string line;
        while (host.Running && (line = Console.ReadLine()) != null)
        {
            foreach (string printed in host.Execute(line))
                Console.WriteLine(printed);
        }
    }
}
