using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using PauseMenuSave;
using PauseMenuSave.Logic;
using UnityEngine;
using Xunit;

/// <summary>
/// The plug-in loaded and driven as the host drives it. The tests share the
/// engine's and the game's static state, so they run one at a time.
/// </summary>
public class PluginTests
{
    private const string Id = "galteno.sotf.pausemenusave";

    /// <summary>A new game folder, with the config file given, and the plug-in loaded.</summary>
    private static string Start(string config = null)
    {
        new Harmony(Id).UnpatchAll(Id);
        Engine.Reset();
        string folder = Directory.CreateTempSubdirectory().FullName;
        if (config != null)
        {
            Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(folder, "BepInEx", "config", Id + ".cfg"), config);
        }
        Host.Start(folder);
        return folder;
    }

    /// <summary>The lines printed while the commands ran.</summary>
    private static List<string> Run(params string[] commands)
    {
        int before = Host.Lines.Count;
        foreach (string command in commands) Host.Run(command);
        return Host.Lines.Skip(before).ToList();
    }

    private static bool Saved(List<string> lines, string slot) =>
        lines.Any(l => l.StartsWith($"save written: slot folder {slot},"));

    [Fact]
    public void LoadBindsMovesOldPlacesAndRefusesShortIntervals()
    {
        string folder = Start("[General]\nButtonText = Go\n[Auto-save]\nAutoSaveMinutes = 7.6\n"
            + "SavedMessage = Done\n[Message]\nMessageSeconds = 5\n");
        string path = Path.Combine(folder, "BepInEx", "config", Id + ".cfg");
        var lines = File.ReadAllLines(path);

        Assert.Contains("# Minutes between auto-saves. Advised: 1 to 60.", lines);
        Assert.Equal("ButtonText = Go", Assert.Single(lines, l => l.StartsWith("ButtonText")));
        Assert.True(Array.IndexOf(lines, "ButtonText = Go") > Array.IndexOf(lines, "[Texts]"));
        Assert.Equal("SavedMessage = Done", Assert.Single(lines, l => l.StartsWith("SavedMessage")));
        Assert.Equal("MessageSeconds = 5", Assert.Single(lines, l => l.StartsWith("MessageSeconds")));
        Assert.DoesNotContain("[Message]", lines);
        Assert.Contains("AutoSaveEnabled = True", lines);
        Assert.Contains("AutoSaveMinutes = 8", lines);
        Assert.Equal("[Info:PauseMenuSave] PauseMenuSave 0.1.26 loaded", Host.Lines.Last());

        var shown = Run("set Auto-save AutoSaveMinutes 0");
        Assert.Contains(shown, l => l.StartsWith("[Warning:PauseMenuSave] [Auto-save] AutoSaveMinutes = 0 refused"));
        Assert.Contains("AutoSaveMinutes = 10", File.ReadAllLines(path));
    }

    [Fact]
    public void AutoSaveSavesTheWorldToItsSlotUnderItsName()
    {
        Start();
        Assert.False(Saved(Run("set Auto-save AutoSaveMinutes 1", "world 3 MyBase", "wait 59"), "3"));
        var shown = Run("wait 4");
        Assert.Contains("save written: slot folder 3, 'MyBase', world and player", shown);
        Assert.Contains("HUD: Game Saved (3 s)", shown);
        Assert.Contains("[Info:PauseMenuSave] Auto-saved to slot 3 ('MyBase', the game's selected slot).", shown);
    }

    [Fact]
    public void AutoSaveSkipsWhilePausedOrGuestAndWaitsWhileAwayOrDown()
    {
        Start();
        Run("set Debug FullLogging true", "set Auto-save AutoSaveMinutes 1", "world 3 MyBase");
        var shown = Run("pause", "wait 62", "resume");
        Assert.Contains(shown, l => l.Contains("Auto-save skipped: pause menu open"));
        shown.AddRange(Run("guest", "wait 61", "host"));
        Assert.Contains(shown, l => l.Contains("Auto-save skipped: multiplayer guest"));
        Assert.False(Saved(shown, "3"));

        shown = Run("view inventory", "wait 61");
        Assert.Contains(shown, l => l.Contains("Auto-save due, waiting: player view Inventory."));
        Assert.False(Saved(shown, "3"));
        Assert.True(Saved(Run("view world", "wait 2"), "3"));

        shown = Run("down", "wait 61");
        Assert.Contains(shown, l => l.Contains("waiting: player dead, down or knocked out."));
        Assert.False(Saved(shown, "3"));
        Assert.True(Saved(Run("up", "wait 2"), "3"));
    }

    [Fact]
    public void AutoSaveReportsANewGameWithoutSlotAndAMissingName()
    {
        Start();
        var shown = Run("set Auto-save AutoSaveMinutes 1", "world 0 New", "wait 62");
        Assert.Contains("HUD: " + Texts.Get("en", "NoSlot") + " (3 s)", shown);
        Assert.Contains(shown, l => l.StartsWith("[Warning:PauseMenuSave] Auto-save skipped: game has no save slot yet"));

        shown = Run("world 3", "wait 62");
        Assert.Contains("HUD: Save failed (3 s)", shown);
        Assert.Contains(shown, l => l.StartsWith("[Error:PauseMenuSave] Auto-save failed:"));
        Assert.False(Saved(shown, "3"));
    }

    [Fact]
    public void NoAutoSaveWhenOffOrOnTheTitleScreen()
    {
        Start();
        Run("set Auto-save AutoSaveMinutes 1", "set General Enabled false", "world 3 MyBase");
        Assert.False(Saved(Run("wait 62"), "3"));
        Assert.False(Saved(Run("set General Enabled true", "set Auto-save AutoSaveEnabled false", "wait 62"), "3"));
        Assert.False(Saved(Run("set Auto-save AutoSaveEnabled true", "leave", "wait 62"), "3"));
    }

    [Fact]
    public void AutoSaveFollowsTheGamesOwnSavesButNotAGuestsCharacter()
    {
        Start();
        var shown = Run("set Auto-save AutoSaveMinutes 1", "world 3 MyBase", "save 5", "guest", "save 7", "host");
        Assert.Contains("save written: slot folder 7, 'MyBase', player only", shown);
        shown = Run("wait 62");
        Assert.True(Saved(shown, "5"));
        Assert.False(Saved(shown, "3") || Saved(shown, "7"));
    }

    [Fact]
    public void MessagesShowOnTheHudOrInABoxForMessageSeconds()
    {
        Start();
        Run("world 3 MyBase");
        Assert.Equal(new[] { "HUD: Hello (3 s)" }, Show("Hello"));

        Run("pause");
        Assert.Empty(Show("Hello"));
        Assert.Contains("box 'Hello' at (932, 40)", Run("wait 2"));
        Run("wait 2");
        Assert.Empty(GUI.Boxes);

        Run("resume", "set Texts MessageSeconds 0");
        Assert.Empty(Show("Hello"));
        Assert.DoesNotContain(Run("pause", "wait 1"), l => l.StartsWith("box"));
    }

    private static List<string> Show(string text)
    {
        int before = Host.Lines.Count;
        AutoSaver.Instance.Show(text);
        return Host.Lines.Skip(before).ToList();
    }

    [Fact]
    public void TextsComeFromTheSettingThenTheGameThenTheMod()
    {
        Start();
        string Saved() => Plugin.Text(Plugin.SavedMessage, "Saved", "ScreenPrompts", "GAME_SAVED");
        Assert.Equal("Game Saved", Saved());
        Run("lang de");
        Assert.Equal("Spiel gespeichert", Saved());
        Run("set Texts SavedMessage Done");
        Assert.Equal("Done", Saved());
        Assert.Equal("Speichern", Plugin.Text(Plugin.ButtonText, "Button"));
    }

    [Fact]
    public void TextsFallBackToTheLanguageThenEnglish()
    {
        Assert.Equal("Sauvegarder", Texts.Get("fr-CA", "Button"));
        Assert.Equal("Salvar", Texts.Get("pt-BR", "Button"));
        Assert.Equal("Save", Texts.Get("pt", "Button"));
        Assert.Equal("Save", Texts.Get(null, "Button"));

        string removed = Texts.All["ko"]["Failed"];
        Texts.All["ko"].Remove("Failed");
        try
        {
            Start();
            Assert.Contains(Host.Lines, l => l.StartsWith("[Warning:PauseMenuSave]") && l.Contains("'Failed'") && l.Contains("'ko'"));
            Assert.Equal("Save failed", Texts.Get("ko", "Failed"));
        }
        finally { Texts.All["ko"]["Failed"] = removed; }
    }

    [Fact]
    public void FullLoggingTracesOnlyWhileOn()
    {
        Start();
        Assert.Contains(Run("set Debug FullLogging true", "world 3 MyBase", "wait 2"),
            l => l.Contains("Auto-save countdown started: next save in 10 min."));
        Assert.DoesNotContain(Run("set Debug FullLogging false", "leave", "wait 2"),
            l => l.Contains("Auto-save"));
        Assert.Contains(Run("set Debug FullLogging true", "wait 2"),
            l => l.Contains("Auto-save stopped: no player in the world"));
    }
}
