using System;
using System.IO;
using BelneTro.SotfCommon;
using HarmonyLib;
using Sons.Gameplay.GameSetup;
using Sons.Gui;
using Sons.Multiplayer;
using Sons.Save;
using TheForest.Utils;
using UnityEngine;
using static BelneTro.SotfCommon.ModLog;

namespace PauseMenuSave
{
    /// <summary>
    /// Lives on a game object and does its work at most once a second of unscaled time, so the
    /// countdown keeps running while the game is paused or time-scaled.
    /// </summary>
    public class AutoSaver : MonoBehaviour
    {
        internal static AutoSaver Instance;

        /// <summary>
        /// Marker values: _nextSave below 0 means no countdown is running, and _confirmAt below 0
        /// means no confirmation is pending.
        /// </summary>
        private const float CheckSeconds = 1f;
        private float _nextSave = -1f;
        private float _nextCheck;
        private float _confirmAt = -1f;

        /// <summary>
        /// Set while an auto-save waits for the game's own save to finish, and
        /// whether the game's save finished meanwhile.
        /// </summary>
        private static bool _awaitingGame;
        /// <summary>
        /// These are static because the static Harmony postfix below reads and writes them.
        /// </summary>
        private static bool _gameReacted;

        /// <summary>
        /// The numbered slot folder the game last saved the world to; 0 when
        /// none since the player was last in a world.
        /// </summary>
        private static uint _lastWrittenSlot;

        /// <summary>
        /// IL2CPP needs this pointer constructor to wrap a native instance of an injected
        /// MonoBehaviour.
        /// </summary>
        public AutoSaver(IntPtr ptr) : base(ptr) { }

        private void Update()
        {
            if (Time.unscaledTime < _nextCheck) return;
            _nextCheck = Time.unscaledTime + CheckSeconds;
            // A pending confirmation is only looked at on a one-second check, so it fires 1 to 2 s
            // after the save.
            if (_confirmAt >= 0f && Time.unscaledTime >= _confirmAt) Confirm();

            float minutes = Plugin.AutoSaveMinutes.Value;

            // Without a player, the slot of the world that was left is forgotten.
            if (LocalPlayer.Inventory == null) _lastWrittenSlot = 0;

            // 0 means running. When several stop reasons apply, the order picks the reported one:
            // mod off, then auto-save off, then no player.
            int stopped = !Plugin.Enabled.Value ? 1
                : !Plugin.AutoSaveEnabled.Value ? 2
                : LocalPlayer.Inventory == null ? 3 : 0;
            if (ModLog.Changed(GetInstanceID(), "stopped", stopped) && stopped != 0)
                Trace(stopped == 2 ? "Auto-save stopped: AutoSaveEnabled is off."
                    : stopped == 1 ? "Auto-save stopped: mod off (General/Enabled)."
                    : "Auto-save stopped: no player in the world (title screen or"
                    + " loading).");
            if (stopped != 0)
            {
                // A pause in the countdown clears the timer, so a full interval starts again when
                // saving resumes.
                _nextSave = -1f;
                return;
            }

            // The countdown starts when the world opens, not when the timer is
            // created: the title screen and a loading do not count.
            if (_nextSave < 0f)
            {
                // The first check in a world only arms the timer. For example, 10 minutes at
                // unscaledTime 100 gives a save due at 700.
                _nextSave = Time.unscaledTime + minutes * 60f;
                Trace($"Auto-save countdown started: next save in {minutes} min.");
                return;
            }
            if (Time.unscaledTime < _nextSave) return;

            // Due: wait while the player is out of the world or down, skip
            // while the pause menu is open or on a multiplayer guest.
            if (!LocalPlayer.IsInWorld)
            {
                // 1 plus the view keeps the key away from 0 (running) and -1 (down), so each new
                // view is traced once.
                if (ModLog.Changed(GetInstanceID(), "wait",
                    1 + (int)LocalPlayer.CurrentView))
                    Trace($"Auto-save due, waiting: player view"
                        + $" {LocalPlayer.CurrentView}.");
            }
            else if (IsDown())
            {
                if (ModLog.Changed(GetInstanceID(), "wait", -1))
                    Trace("Auto-save due, waiting: player dead, down or knocked out.");
            }
            else
            {
                ModLog.Changed(GetInstanceID(), "wait", 0);
                // A skip reschedules a whole interval. The waiting branches keep the save due, so
                // it runs at the first check after the player is back.
                _nextSave = Time.unscaledTime + minutes * 60f;
                if (PauseMenu.IsActive)
                    Trace("Auto-save skipped: pause menu open, next one in "
                        + minutes + " min.");
                else if (BoltNetwork.isClient)
                    Trace("Auto-save skipped: multiplayer guest, the host saves"
                        + " the world.");
                else Save();
            }
        }

        /// <summary>Dead, dying or downed.</summary>
        internal static bool IsDown()
        {
            // Either object can be null outside a world, and then it counts as not down.
            var stats = LocalPlayer.Stats;
            return (LocalPlayer.Vitals != null && !LocalPlayer.Vitals.IsAlive())
                || (stats != null && (stats.IsDead() || stats.IsDying()
                    || stats.PlayerIsDowned));
        }

        /// <summary>
        /// The game's own lookup of the world's slot, for the log.
        /// </summary>
        private static string GameSlotByGuid()
        {
            // This is only for the log, so any failure becomes text instead of an exception.
            try
            {
                string guid = CoopLobbyManager.ActiveGuid();
                var type = GameSetupManager.GetSaveGameType();
                return $"game's lookup for world '{guid}': slot"
                    + $" {CoopSaveUtils.GetSaveIdForGuid(type, guid)}";
            }
            catch (Exception e) { return "game's lookup failed: " + e.Message; }
        }

        /// <summary>
        /// Saves the world with the game's own save, to the slot the game last
        /// saved it to, else to the game's selected slot, under the name the
        /// game's save menu gives the current game.
        /// </summary>
        internal void Save()
        {
            try
            {
                // The last slot the game wrote takes priority. After loading slot 3 and saving by
                // hand to slot 5, auto-saves go to 5. A result of 0 means a new game that has no
                // slot yet.
                uint slot = _lastWrittenSlot != 0 ? _lastWrittenSlot
                    : GameSetupManager.GetSelectedSaveId();
                if (slot == 0)
                {
                    Show(Plugin.Text(Plugin.NoSlotMessage, "NoSlot"));
                    Plugin.Logger.LogWarning(
                        "Auto-save skipped: game has no save slot yet ("
                        + GameSlotByGuid() + ").");
                    return;
                }
                // The name the pause menu's save menu holds for the current game.
                var instance = PauseMenu._instance;
                var menu = instance != null ? instance._saveMenu : null;
                string name = menu != null ? menu.GetCurrentGameSaveName() : null;
                // The throw lands in the catch below, which shows the failure message.
                if (string.IsNullOrEmpty(name))
                    throw new InvalidOperationException(
                        "current game save name not found");
                // Both flags are set before the save call, so a postfix that runs during the save
                // can see the wait.
                _awaitingGame = true;
                _gameReacted = false;
                // Read before the game's save, whose postfix sets the slot.
                string from = _lastWrittenSlot != 0
                    ? "the slot the game last wrote"
                    : "the game's selected slot";
                SaveGameManager.SaveToSlot((int)slot, name);
                // If the game's postfix has not answered by then, Confirm shows the "Game Saved"
                // text itself.
                _confirmAt = Time.unscaledTime + 1f;
                Plugin.Logger.LogInfo($"Auto-saved to slot {slot} ('{name}', "
                    + from + ").");
            }
            catch (Exception e)
            {
                // Clearing the flag means a later save by the game is not taken as the answer to
                // this failed one.
                _awaitingGame = false;
                Show(Plugin.Text(Plugin.FailedMessage, "Failed"));
                Plugin.Logger.LogError("Auto-save failed: " + e);
            }
        }

        private void Confirm()
        {
            _confirmAt = -1f;
            _awaitingGame = false;
            // The game already showed its own message, so a second one would repeat it.
            if (_gameReacted) return;
            Trace("Game did not announce the auto-save: showing its own 'Game Saved'"
                + " message.");
            Show(Plugin.Text(Plugin.SavedMessage, "Saved", "ScreenPrompts", "GAME_SAVED"));
        }

        /// <summary>Shows a message with the game's HUD while playing, or in the
        /// mod's own box while the pause menu is up or the HUD fails.
        /// MessageSeconds 0 shows nothing.</summary>
        internal void Show(string text)
        {
            float seconds = Plugin.MessageSeconds.Value;
            if (seconds <= 0f)
            {
                Trace($"Message '{text}' not shown: MessageSeconds is {seconds}.");
                return;
            }
            var hud = HudGui._instance;
            // The box is also the fallback when the HUD call throws.
            if (!PauseMenu.IsActive && hud != null)
            {
                try
                {
                    hud.DisplayGeneralMessage(text, seconds);
                    Trace($"Message '{text}' shown by the game's HUD for {seconds} s.");
                    return;
                }
                catch (Exception e)
                {
                    Plugin.Logger.LogWarning("Game HUD message failed, using a box: "
                        + e.Message);
                }
            }
            Trace($"Message '{text}' shown in a box for {seconds} s"
                + $" ({(PauseMenu.IsActive ? "pause menu open" : "no game HUD")}).");
            // One box is reused: a new message replaces the text and restarts its time.
            var box = GetComponent<MessageBox>() ?? gameObject.AddComponent<MessageBox>();
            box.Message = text;
            box.Until = Time.unscaledTime + seconds;
            box.enabled = true;
        }

        /// <summary>
        /// After the game's own save: remembers the numbered slot folder it
        /// wrote the world to, and tells a waiting auto-save that the game
        /// finished the save itself.
        /// </summary>
        [HarmonyPatch(typeof(SaveGameManager), nameof(SaveGameManager.Save),
            typeof(string), typeof(string), typeof(bool))]
        private static class GameSaveDone
        {
            /// <summary>
            /// Harmony binds these parameters by name to Save's dir and savePlayerOnly. The name
            /// argument is not needed here.
            /// </summary>
            private static void Postfix(string dir, bool savePlayerOnly)
            {
                if (savePlayerOnly)
                    Trace("Game saved a character only (guest): not a world"
                        + " slot, auto-save slot unchanged.");
                else if (!uint.TryParse(Path.GetFileName(
                        dir?.TrimEnd('/', '\\')), out uint slot) || slot == 0)
                    Trace($"Game saved to '{dir}', not a numbered slot"
                        + " folder: auto-save slot unchanged.");
                else if (slot != _lastWrittenSlot)
                {
                    _lastWrittenSlot = slot;
                    Plugin.Logger.LogInfo($"Game saved to slot {slot}: auto-save"
                        + $" will save there (game's own slot id:"
                        + $" {GameSetupManager.GetSelectedSaveId()}).");
                }
                // Any game save counts as the answer, whether or not its slot was recognised.
                if (!_awaitingGame) return;
                _gameReacted = true;
                Trace("Game save finished, its after-save callbacks ran: the"
                    + " game confirms the save itself.");
            }
        }
    }
}
