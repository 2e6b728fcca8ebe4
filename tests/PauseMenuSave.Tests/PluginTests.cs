/*
 * Loads the plug-in through Host and drives it with the same text commands a person would type,
 * then checks the printed lines and the config file. Every test first calls Start, which removes
 * earlier Harmony patches, forgets all engine objects, writes a fresh config in a new temporary
 * folder and loads the plug-in again. The engine, the game and Host all keep static state, so a
 * test that skipped Start would see another test's objects, settings and printed lines. Run
 * returns only the lines printed by its own commands, echoes and log lines included.
 */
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
    /// <summary>
    /// Must equal the plug-in's GUID: the BasePlugin stub names the config file GUID + ".cfg", so
    /// Start writes its config text to the file the plug-in reads only while this matches.
    /// </summary>
    private const string Id = "galteno.sotf.pausemenusave";

    /// <summary>A new game folder, with the config file given, and the plug-in loaded.</summary>
    private static string Start(string config = "")
    {
        // Removes whatever patches were made under Id by an earlier load before Host.Start loads
        // the plug-in again.
        new Harmony(Id).UnpatchAll(Id);
        // Without this, the objects of earlier tests would stay in Engine.Objects, and their
        // Update and OnGUI would still run in every frame.
        Engine.Reset();
        string folder = Directory.CreateTempSubdirectory().FullName;
        string path = Path.Combine(folder, "BepInEx", "config", Id + ".cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // The file must exist before Host.Start, because ConfigFile reads it only in its
        // constructor; the empty default gives no lines, so every setting takes its default.
        File.WriteAllText(path, config);
        Host.Start(folder);
        return path;
    }

    /// <summary>The lines printed while the commands ran.</summary>
    private static List<string> Run(params string[] commands)
    {
        // Host.Lines also collects log lines through the ManualLogSource listener, so counting
        // before and skipping after keeps exactly this call's output.
        int before = Host.Lines.Count;
        foreach (string command in commands) Host.Run(command);
        return Host.Lines.Skip(before).ToList();
    }

    private static bool Has(List<string> lines, string part) => lines.Any(l => l.Contains(part));

    [Fact]
    public void LoadBindsMovesOldPlacesAndRefusesShortIntervals()
    {
        // Old placements are given on purpose: ButtonText under General and MessageSeconds under a
        // Message section. The asserts expect them moved to Texts with the Message section gone,
        // and 7.6 minutes written back as 8.
        string path = Start("[General]\nButtonText = Go\n[Auto-save]\nAutoSaveMinutes = 7.6\n[Message]\nMessageSeconds = 5\n");
        var lines = File.ReadAllLines(path);
        Assert.Contains("# Minutes between auto-saves. Advised: 1 to 60.", lines);
        Assert.Equal("ButtonText = Go", Assert.Single(lines, l => l.StartsWith("ButtonText")));
        Assert.True(System.Array.IndexOf(lines, "ButtonText = Go") > System.Array.IndexOf(lines, "[Texts]"));
        Assert.Contains("MessageSeconds = 5", lines);
        Assert.DoesNotContain("[Message]", lines);
        Assert.Contains("AutoSaveEnabled = True", lines);
        Assert.Contains("AutoSaveMinutes = 8", lines);
        Assert.Equal("[Info:PauseMenuSave] PauseMenuSave 0.1.26 loaded", Host.Lines.Last());

        // After the refusal the file must show 10, neither the 0 asked for nor the 8 from before.
        Assert.True(Has(Run("set Auto-save AutoSaveMinutes 0"), "[Warning:PauseMenuSave] [Auto-save] AutoSaveMinutes = 0 refused"));
        Assert.Contains("AutoSaveMinutes = 10", File.ReadAllLines(path));
    }

    [Fact]
    public void AutoSaveSavesTheWorldToItsSlotUnderItsName()
    {
        Start();
        // The world command leaves, waits 2 s and only then places the player, so the count starts
        // afterwards. 59 s stays short of the 60 s interval, and 4 more seconds (63 s) pass it.
        Assert.False(Has(Run("set Auto-save AutoSaveMinutes 1", "world 3 MyBase", "wait 59"), "save written"));
        var shown = Run("wait 4");
        Assert.True(Has(shown, "save written: slot folder 3, 'MyBase', world and player"));
        Assert.Contains("HUD: Game Saved (3 s)", shown);
        Assert.True(Has(shown, "Auto-saved to slot 3 ('MyBase', the game's selected slot)."));
    }

    [Fact]
    public void AutoSaveSkipsWhilePausedOrGuestAndWaitsWhileAwayOrDown()
    {
        Start();
        var shown = Run("set Debug FullLogging true", "set Auto-save AutoSaveMinutes 1", "world 3 MyBase",
            "pause", "wait 62", "resume", "guest", "wait 61", "host", "view inventory", "wait 61");
        Assert.True(Has(shown, "Auto-save skipped: pause menu open"));
        Assert.True(Has(shown, "Auto-save skipped: multiplayer guest"));
        Assert.True(Has(shown, "Auto-save due, waiting: player view Inventory."));
        Assert.False(Has(shown, "save written"));
        // The due save happens within 2 s of returning to the world view, so waiting keeps the
        // save due instead of starting a new minute.
        Assert.True(Has(Run("view world", "wait 2"), "save written"));

        shown = Run("down", "wait 61");
        Assert.True(Has(shown, "waiting: player dead, down or knocked out."));
        Assert.False(Has(shown, "save written"));
        Assert.True(Has(Run("up", "wait 2"), "save written"));
    }

    [Fact]
    public void AutoSaveReportsANewGameWithoutSlotAndAMissingName()
    {
        Start();
        // Slot 0 stands for a new game, which has no slot to save into.
        var shown = Run("set Auto-save AutoSaveMinutes 1", "world 0 New", "wait 62");
        Assert.Contains($"HUD: {Texts.Get("en", "NoSlot")} (3 s)", shown);
        Assert.True(Has(shown, "[Warning:PauseMenuSave] Auto-save skipped: game has no save slot yet"));

        // With no name after the slot, the save name is null; the test expects a failure message
        // and no file written.
        shown = Run("world 3", "wait 62");
        Assert.Contains("HUD: Save failed (3 s)", shown);
        Assert.True(Has(shown, "[Error:PauseMenuSave] Auto-save failed:"));
        Assert.False(Has(shown, "save written"));
    }

    [Fact]
    public void NoAutoSaveWhenOffOrOnTheTitleScreen()
    {
        Start();
        Assert.False(Has(Run("set Auto-save AutoSaveMinutes 1", "set General Enabled false", "world 3 MyBase", "wait 62",
            "set General Enabled true", "set Auto-save AutoSaveEnabled false", "wait 62",
            "set Auto-save AutoSaveEnabled true", "leave", "wait 62"), "save written"));
    }

    [Fact]
    public void AutoSaveFollowsTheGamesOwnSavesButNotAGuestsCharacter()
    {
        Start();
        Assert.True(Has(Run("set Auto-save AutoSaveMinutes 1", "world 3 MyBase", "save 5", "guest", "save 7", "host"),
            "save written: slot folder 7, 'MyBase', player only"));
        // The game's own save to slot 5 moves the auto-save to slot 5, while the guest's save to
        // slot 7 does not. With the upscaler off, the picture is full size.
        Assert.Equal(new[] { "save written: slot folder 5, 'MyBase', world and player, picture 1920x1080" },
            Run("wait 62").Where(l => l.StartsWith("save written")));
    }

    [Fact]
    public void MessagesShowOnTheHudOrInABoxForMessageSeconds()
    {
        Start();
        Run("world 3 MyBase");
        AutoSaver.Instance.Show("Hello");
        Assert.Equal("HUD: Hello (3 s)", Host.Lines.Last());

        Run("pause");
        AutoSaver.Instance.Show("Hello");
        // The first line is the "> wait 2" echo. While paused, the message is drawn as a box
        // centred by width: "Hello" is 5 × 8 + 16 = 56 px wide, and (1920 − 56) / 2 = 932.
        Assert.Equal(new[] { "box 'Hello' at (932, 40)" }, Run("wait 2").Skip(1));
        Run("wait 2");
        // Four seconds on, past the 3 s the HUD message shows by default, the box is gone.
        Assert.Empty(GUI.Boxes);

        Run("set Texts MessageSeconds 0");
        AutoSaver.Instance.Show("Hello");
        // With MessageSeconds at 0, no box is drawn, so only the echo is printed.
        Assert.Equal(new[] { "> wait 2" }, Run("wait 2"));
    }

    [Fact]
    public void TextsComeFromTheSettingThenTheGameThenTheMod()
    {
        Start();
        // With English, the game's own string is used. German has no game string here, so the
        // mod's text is used. Once the setting is set, it wins over both.
        string Saved() => Plugin.Text(Plugin.SavedMessage, "Saved", "ScreenPrompts", "GAME_SAVED");
        Assert.Equal("Game Saved", Saved());
        Run("lang de");
        Assert.Equal("Spiel gespeichert", Saved());
        Run("set Texts SavedMessage Done");
        Assert.Equal("Done", Saved());
    }

    [Fact]
    public void TextsFallBackToTheLanguageThenEnglish()
    {
        // The expected chain: fr-CA gives French, pt-BR has its own text, pt and null both give
        // English.
        Assert.Equal("Sauvegarder", Texts.Get("fr-CA", "Button"));
        Assert.Equal("Salvar", Texts.Get("pt-BR", "Button"));
        Assert.Equal("Save", Texts.Get("pt", "Button"));
        Assert.Equal("Save", Texts.Get(null, "Button"));

        // Texts.All is shared static data, so the removed text is put back in finally, even when
        // an assert fails.
        Texts.All["ko"].Remove("Failed", out string removed);
        try
        {
            Start();
            Assert.True(Has(Host.Lines, "[Warning:PauseMenuSave] Text 'Failed' missing in language 'ko'"));
            Assert.Equal("Save failed", Texts.Get("ko", "Failed"));
        }
        finally { Texts.All["ko"]["Failed"] = removed; }
    }

    [Fact]
    public void FullLoggingTracesOnlyWhileOn()
    {
        Start();
        Assert.True(Has(Run("set Debug FullLogging true", "world 3 MyBase", "wait 2"), "Auto-save countdown started"));
        Assert.False(Has(Run("set Debug FullLogging false", "leave", "wait 2"), "Auto-save"));
        Assert.True(Has(Run("set Debug FullLogging true", "wait 2"), "Auto-save stopped: no player in the world"));
    }

    [Fact]
    public void TheSaveButtonFollowsTheGamesSaveEntryAndSavesTheWorld()
    {
        Start();
        // The copy is added last, at index 4. The game's Save entry stands at 1, which is less
        // than 4, so the copy is moved to 1 + 1 = 2.
        Assert.True(Has(Run("world 3 MyBase", "pause", "menu"), "1 'Save' (Save), 2 'Save' (PauseMenuSave), 3 'Options'"));
        Assert.True(Has(Run("click 2"), "save written: slot folder 3, 'MyBase', world and player"));
        // ButtonPosition 0 gives Math.Min(0, childCount − 1) = 0, so the button goes first.
        Assert.True(Has(Run("resume", "set General ButtonPosition 0", "pause", "menu"),
            "menu: 0 'Save' (PauseMenuSave), 1 'Resume' (Resume), 2 'Save' (Save), 3"));
    }

    [Fact]
    public void TheSaveButtonSavesAGuestsCharacterAndReportsANewGameWithoutSlot()
    {
        Start();
        // On a guest, the click saves only the character. The pause menu is still open, so the
        // confirmation appears as a box, here (1920 − (15 × 8 + 16)) / 2 = 892.
        var shown = Run("guest", "world 3 MyBase", "pause", "click 2", "wait 1");
        Assert.True(Has(shown, "save written: slot folder 3, 'MyBase', player only"));
        Assert.Contains("box 'Character saved' at (892, 40)", shown);
        Assert.True(Has(Run("host", "world 0 New", "pause", "click 2", "wait 1"), $"box '{Texts.Get("en", "NoSlot")}'"));
    }

    [Fact]
    public void NoSaveButtonWhenTheModIsOff()
    {
        Start();
        // With the mod off, no copy is made at all, so the bar keeps only the game's four entries.
        Assert.Contains("menu: 0 'Resume' (Resume), 1 'Save' (Save), 2 'Options' (Options), 3 'Quit' (Quit)",
            Run("set General Enabled false", "world 3 MyBase", "pause", "menu"));
    }

    [Fact]
    public void TheSavePictureIsDrawnWithoutTheUpscalerWhileTheSettingIsOn()
    {
        Start();
        // Under DLSS the game would draw the picture at 0.5 scale. The patch forces full size
        // (1920x1080), and with the setting off the picture drops to 960x540.
        Assert.True(Has(Run("upscaler dlss", "world 3 MyBase", "save 3"), "picture 1920x1080"));
        Assert.True(Has(Run("set Thumbnail WithoutUpscaler false", "save 3"), "picture 960x540"));
    }
}
