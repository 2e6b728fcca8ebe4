/*
 * Sets the mod up at load and resolves the texts it shows. Load binds every setting, carries
 * values over from older setting forms and places, starts the shared log, applies the Harmony
 * patches and creates the persistent object that runs AutoSaver. The logger must be set before
 * anything that logs, and the moved settings must be bound before SettingMove copies into them.
 * Text picks a message from the player's setting, else the game's localization table, else the
 * mod's own texts.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;
using UnityEngine.Localization.Settings;
using BelneTro.SotfCommon;
using PauseMenuSave.Logic;

namespace PauseMenuSave
{
    [BepInPlugin("galteno.sotf.pausemenusave", "PauseMenuSave", Version)]
    public class Plugin : BasePlugin
    {
        internal const string Version = "0.1.26";

        internal static ManualLogSource Logger;
        internal static ConfigEntry<bool> FullLogging;
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<string> ButtonText;
        internal static ConfigEntry<int> ButtonPosition;
        internal static ConfigEntry<bool> AutoSaveEnabled;
        internal static ConfigEntry<int> AutoSaveMinutes;
        internal static ConfigEntry<bool> ThumbnailWithoutUpscaler;
        internal static ConfigEntry<string> SavedMessage;
        internal static ConfigEntry<string> NoSlotMessage;
        internal static ConfigEntry<string> FailedMessage;
        internal static ConfigEntry<string> CharacterSavedMessage;
        internal static ConfigEntry<float> MessageSeconds;
        internal static ConfigEntry<float> MessageTop;

        private const string Automatic = "Empty = automatic, in the game's language.";

        /// <summary>
        /// Puts the setting back to its default, with a warning, whenever its
        /// value breaks the mod: checked now and at every change.
        /// </summary>
        private static void Refuse(ConfigEntry<int> e, Func<int, bool> breaks, string why)
        {
            // One check is shared by the immediate call and the change event, so a bad value read
            // from the file and one typed later are treated alike.
            void Check()
            {
                if (!breaks(e.Value)) return;
                Plugin.Logger.LogWarning(
                    $"[{e.Definition.Section}] {e.Definition.Key} = {e.Value} refused ({why});"
                    + $" back to {e.DefaultValue}.");
                // DefaultValue is an object, hence the cast; this assignment raises SettingChanged
                // again, and for AutoSaveMinutes the default 10 passes m < 1, so the nested check
                // returns at once.
                e.Value = (int)e.DefaultValue;
            }
            Check();
            e.SettingChanged += (_, __) => Check();
        }

        public override void Load()
        {
            // Refuse at 358 and the migration below write through Plugin.Logger, so it must be set
            // before them.
            Logger = Log;
            Texts.SelfCheck();

            Enabled = Config.Bind("General", "Enabled", true,
                "True = the pause menu gets the Save button, auto-save and the save"
                + " picture work as set below. False = no button, no auto-save, the"
                + " game's own save picture, as in the game. Default true.");
            ButtonPosition = Config.Bind("General", "ButtonPosition", -1,
                "Place of the save button in the pause menu bar, counted from 0 at"
                + " the left. -1 = right after the entry it is copied from."
                + " Advised: -1 to 20.");
            // The old float form of the interval, read once and dropped.
            var oldInterval = Config.Bind("Auto-save", "AutoSaveMinutes", 10f,
                "Old form of the setting, replaced below.");
            // The old value is read before its definition is removed; once removed, the entry is
            // no longer kept in the config.
            float old = oldInterval.Value;
            Config.Remove(oldInterval.Definition);
            // The old float becomes the default for the on/off switch: an old interval of 0 makes
            // auto-save off by default.
            AutoSaveEnabled = Config.Bind("Auto-save", "AutoSaveEnabled", old > 0f,
                "True = the game is saved automatically (single player or host).");
            AutoSaveMinutes = Config.Bind("Auto-save", "AutoSaveMinutes", 10,
                "Minutes between auto-saves. Advised: 1 to 60.");
            Refuse(AutoSaveMinutes, m => m < 1,
                "less than a minute would save over your game every second;"
                + " AutoSaveEnabled turns auto-save off");
            // The old interval, rounded to whole minutes, is carried over.
            int minutes = Math.Max(1, (int)Math.Round(old));
            // Example: old 7.6 rounds to 8; if AutoSaveMinutes reads 10, it becomes 8. Old 0.3
            // rounds to 0, which Math.Max raises to 1.
            if (old > 0f && minutes != AutoSaveMinutes.Value)
            {
                Logger.LogInfo($"Old auto-save interval {old} min kept as"
                    + $" AutoSaveMinutes = {minutes}.");
                // This assignment goes through Refuse's change handler; the minimum of 1 from
                // Math.Max always passes it.
                AutoSaveMinutes.Value = minutes;
            }
            ThumbnailWithoutUpscaler = Config.Bind("Thumbnail",
                "WithoutUpscaler", true,
                "True = the picture of your view that the game takes at each save"
                + " (shown in the load menu) is drawn at full size without DLSS or"
                + " dynamic resolution, as the game already does for FSR 3. Every"
                + " save, shelters included. False = the game's own picture."
                + " Default true.");
            ButtonText = Config.Bind("Texts", "ButtonText", "",
                "Text of the save button added to the pause menu. Empty ="
                + " automatic, in the game's language.");
            SavedMessage = Config.Bind("Texts", "SavedMessage", "",
                "Message shown after an auto-save. Empty = automatic, in the"
                + " game's language.");
            NoSlotMessage = Config.Bind("Texts", "NoSlotMessage", "",
                "Message shown when a new game has no save slot yet. Empty ="
                + " automatic, in the game's language.");
            FailedMessage = Config.Bind("Texts", "FailedMessage", "",
                "Message shown when a save fails. Empty = automatic, in the"
                + " game's language.");
            CharacterSavedMessage = Config.Bind("Texts", "CharacterSavedMessage", "",
                "Message shown when a multiplayer guest saves their character with"
                + " the button. Empty = automatic, in the game's language.");
            MessageSeconds = Config.Bind("Texts", "MessageSeconds", 3f,
                "How long messages stay on screen, in seconds (the game's own"
                + " message in game, a box in the pause menu). 0 = no message."
                + " Advised: 0 to 30.");
            MessageTop = Config.Bind("Texts", "MessageTop", 40f,
                "Distance of the pause menu message box from the top of the screen,"
                + " in pixels. Advised: 0 to 2000.");
            FullLogging = Config.Bind("Debug", "FullLogging", false,
                "True = the BepInEx log gets every step useful to diagnose a"
                + " problem (decisions, values read, object aimed at, failures"
                + " with their cause). False = only loading, version and errors.");
            // Until this runs, ModLog's Trace and Changed have no flag to read; AutoSaver calls
            // them from its first Update.
            ModLog.Init(Logger, FullLogging);

            // Values written at the places older versions used are moved to
            // the new places bound above.
            SettingMove.Move(Config, "General", "ButtonText", ButtonText);
            // Each move overwrites the new place only when the old place had been written, so an
            // unwritten old key leaves the bound value untouched.
            SettingMove.Move(Config, "Auto-save", "SavedMessage", SavedMessage);
            SettingMove.Move(Config, "Auto-save", "NoSlotMessage", NoSlotMessage);
            SettingMove.Move(Config, "Message", "FailedMessage", FailedMessage);
            SettingMove.Move(Config, "Message", "CharacterSavedMessage", CharacterSavedMessage);
            SettingMove.Move(Config, "Message", "MessageSeconds", MessageSeconds);
            SettingMove.Move(Config, "Message", "MessageTop", MessageTop);

            // PatchAll also picks up nested patch classes such as AutoSaver's save postfix, which
            // records the slot the game wrote to.
            new Harmony("galteno.sotf.pausemenusave").PatchAll();

            // Both components are registered with IL2CPP before they are added.
            ClassInjector.RegisterTypeInIl2Cpp<AutoSaver>();
            // Registration must come before AddComponent, otherwise IL2CPP cannot create AutoSaver
            // or the MessageBox that Show adds later.
            ClassInjector.RegisterTypeInIl2Cpp<MessageBox>();

            // The timer lives on a hidden object of its own that survives
            // scene loads and is never saved.
            var timer = new GameObject("PauseMenuSave");
            // Kept across scene loads, so the timer outlives returns to the title screen and later
            // world loads.
            UnityEngine.Object.DontDestroyOnLoad(timer);
            timer.hideFlags = HideFlags.HideAndDontSave;
            // Instance gives other code this one AutoSaver; its Update starts running from the
            // next frame.
            AutoSaver.Instance = timer.AddComponent<AutoSaver>();
            Logger.LogInfo($"PauseMenuSave {Version} loaded");
        }

        /// <summary>
        /// Null when no locale is selected yet; Texts.Get then receives a null code.
        /// </summary>
        private static string LocaleCode => LocalizationSettings.SelectedLocale?.Identifier.Code;

        /// <summary>The setting, then the game's own table, then the mod's.</summary>
        internal static string Text(ConfigEntry<string> setting, string modKey,
            string gameTable = null, string gameKey = null)
        {
            // Any non-empty setting wins over every translation.
            if (!string.IsNullOrEmpty(setting.Value)) return setting.Value;
            // In AutoSaver only the saved message passes a game table; the no-slot and failure
            // messages go straight to the mod's texts.
            if (gameTable != null)
            {
                // Stays "empty" when the lookup returned nothing without throwing; a thrown
                // message replaces it.
                string reason = "empty";
                try
                {
                    string text = LocalizationSettings.StringDatabase.GetLocalizedString(
                        gameTable, gameKey);
                    if (!string.IsNullOrEmpty(text)) return text;
                }
                catch (Exception e) { reason = e.Message; }
                // Keyed by table and key, so a missing game text is warned about once per session
                // although Text is called at each save.
                ModLog.Once("game text " + gameTable + "/" + gameKey,
                    $"Game text {gameTable}/{gameKey} not found ({reason}),"
                    + " using the mod's.", LogLevel.Warning);
            }
            // The mod's own text for the selected locale is the last resort.
            return Texts.Get(LocaleCode, modKey);
        }
    }
}
