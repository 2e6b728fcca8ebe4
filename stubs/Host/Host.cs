// The start: a console program that plays BepInEx's part (creates the plug-in
// and calls Load) and the game's (frames, a world, the pause menu), driven by
// commands typed on standard input, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using PauseMenuSave;
using Sons;
using Sons.Gameplay.GameSetup;
using Sons.Gui;
using Sons.Save;
using TheForest.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public static class Host
{
    private const float FrameSeconds = 0.1f;

    /// <summary>Every line printed since the start, log lines included.</summary>
    public static readonly List<string> Lines = new();

    private static Plugin _plugin;
    private static string _boxes = "";

    static Host()
    {
        ManualLogSource.Listeners += Lines.Add;
        Game.Shows += Print;
    }

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "Game");
        string line;
        while ((line = Console.ReadLine()) != null) Run(line);
    }

    /// <summary>
    /// The game starts in the game folder, on its title screen, with the
    /// plug-in loaded as BepInEx loads it.
    /// </summary>
    public static void Start(string gameFolder)
    {
        Lines.Clear();
        Paths.ConfigPath = Path.Combine(gameFolder, "BepInEx", "config");
        SaveGameManager.SavesFolder = Path.Combine(gameFolder, "Saves");
        LocalizationSettings.StringDatabase.Strings[("en", "ScreenPrompts", "GAME_SAVED")] = "Game Saved";
        SetLanguage("en");
        HudGui._instance = new();
        PauseMenu._instance = new();
        PauseMenu.IsActive = false;
        BoltNetwork.isClient = false;
        SaveGameManager.Upscaler = Upscaler.None;
        Leave();
        _plugin = new Plugin();
        _plugin.Load();
        Wait(FrameSeconds);
    }

    /// <summary>Runs one command and prints what the mod and the game show.</summary>
    public static void Run(string command)
    {
        Print("> " + command);
        string[] w = command.Trim().Split(' ', 4);
        try
        {
            switch (w[0])
            {
                case "world":
                    // The game passes through its loading screen.
                    Leave();
                    Wait(2f);
                    GameSetupManager.SelectedSaveId = uint.Parse(w[1]);
                    PauseMenu._instance._saveMenu.CurrentGameSaveName =
                        w.Length > 2 ? string.Join(' ', w[2..]) : null;
                    LocalPlayer.Inventory = new();
                    LocalPlayer.Vitals = new();
                    LocalPlayer.Stats = new();
                    LocalPlayer.CurrentView = PlayerViews.World;
                    break;
                case "leave": Leave(); break;
                case "view": LocalPlayer.CurrentView = Enum.Parse<PlayerViews>(w[1], true); break;
                case "down": LocalPlayer.Stats.PlayerIsDowned = true; break;
                case "up": LocalPlayer.Stats.PlayerIsDowned = false; break;
                case "guest": BoltNetwork.isClient = true; break;
                case "host": BoltNetwork.isClient = false; break;
                case "pause": PauseMenu._instance.Open(); break;
                case "resume": PauseMenu.IsActive = false; break;
                case "save":
                    SaveGameManager.SaveToSlot(int.Parse(w[1]),
                        PauseMenu._instance._saveMenu.GetCurrentGameSaveName());
                    break;
                case "menu":
                    Print("menu: " + string.Join(", ", Shown().Select((e, i) =>
                        $"{i} '{e.GetComponent<TextMeshProUGUI>().text}' ({e.name})")));
                    break;
                case "click": Shown()[int.Parse(w[1])].GetComponent<Button>().onClick.Invoke(); break;
                case "wait": Wait(float.Parse(w[1])); break;
                case "lang": SetLanguage(w[1]); break;
                case "upscaler": SaveGameManager.Upscaler = Enum.Parse<Upscaler>(w[1], true); break;
                case "set":
                    _plugin.Config[new ConfigDefinition(w[1], w[2])].SetSerializedValue(w[3]);
                    break;
                default: Print($"unknown command '{w[0]}'"); break;
            }
        }
        catch (Exception e)
        {
            Print($"not done: {e.Message}");
        }
    }

    /// <summary>Frames go by; a change in the boxes drawn is printed.</summary>
    private static void Wait(float seconds)
    {
        for (float t = 0f; t < seconds; t += FrameSeconds)
        {
            Engine.Frame(FrameSeconds);
            string boxes = string.Join(", ", GUI.Boxes.Select(b =>
                $"box '{b.Text}' at ({b.Place.x}, {b.Place.y})"));
            if (boxes != _boxes && boxes != "") Print(boxes);
            _boxes = boxes;
        }
    }

    /// <summary>The pause menu bar's shown entries, from the left.</summary>
    private static List<GameObject> Shown()
    {
        var bar = PauseMenu._instance._bar;
        return Enumerable.Range(0, bar.childCount).Select(i => bar.GetChild(i).gameObject)
            .Where(e => e.activeSelf).ToList();
    }

    private static void Leave()
    {
        LocalPlayer.Inventory = null;
        LocalPlayer.Vitals = null;
        LocalPlayer.Stats = null;
        LocalPlayer.CurrentView = PlayerViews.Loading;
    }

    private static void SetLanguage(string code) =>
        LocalizationSettings.SelectedLocale = new Locale { Identifier = new LocaleIdentifier(code) };

    private static void Print(string line)
    {
        Console.WriteLine(line);
        Lines.Add(line);
    }
}
