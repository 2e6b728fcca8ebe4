using System;
using HarmonyLib;
using Sons.Gameplay.GameSetup;
using Sons.Gui;
using Sons.Save;
using TMPro;
using UnityEngine.UI;
using static BelneTro.SotfCommon.ModLog;

namespace PauseMenuSave
{
    /// <summary>
    /// Gives the pause menu's bar the mod's Save button each time the menu
    /// opens: a copy of the game's own Save entry, made once and kept, that
    /// saves the game now.
    /// </summary>
    [HarmonyPatch(typeof(PauseMenu), nameof(PauseMenu.Open))]
    internal static class SaveButton
    {
        /// <summary>
        /// The copy is found again by this name on every opening, so it is only made once.
        /// </summary>
        private const string Name = "PauseMenuSave";

        /// <summary>Settings read at each opening, so a change shows at the next one.</summary>
        private static void Postfix(PauseMenu __instance)
        {
            var original = __instance._saveEntry;
            var bar = original.transform.parent;
            // Find looks only at the bar's direct children.
            var found = bar.Find(Name);
            var button = found != null ? found.gameObject : null;
            if (!Plugin.Enabled.Value)
            {
                // The button is hidden rather than destroyed, so turning the mod back on shows it
                // again.
                if (button != null) button.SetActive(false);
                Trace("Save button not shown: mod off (General/Enabled).");
                return;
            }
            if (button == null)
            {
                button = UnityEngine.Object.Instantiate(original, bar);
                button.name = Name;
                button.GetComponent<Button>().onClick.AddListener(Click);
                Trace("Save button made from the game's Save entry.");
            }
            button.GetComponent<TextMeshProUGUI>().text = Plugin.Text(Plugin.ButtonText, "Button");
            // -1: right after the game's entry, wherever the button stands now.
            int after = original.transform.GetSiblingIndex();
            // A set position is clamped to the last index of the bar.
            int place = Plugin.ButtonPosition.Value >= 0
                ? Math.Min(Plugin.ButtonPosition.Value, bar.childCount - 1)
                : after < button.transform.GetSiblingIndex() ? after + 1 : after;
            button.transform.SetSiblingIndex(place);
            button.SetActive(true);
            Trace($"Save button shown at place {place} of the pause menu bar.");
        }

        /// <summary>
        /// Saves the world as the auto-save does; a multiplayer guest saves
        /// their character with the game's own save.
        /// </summary>
        private static void Click()
        {
            // A host or single player goes through the auto-save path, with its slot checks and
            // messages.
            if (!BoltNetwork.isClient)
            {
                Trace("Save button clicked: saving the world.");
                AutoSaver.Instance.Save();
                return;
            }
            Trace("Save button clicked on a multiplayer guest: saving the character.");
            try
            {
                // The guest path has no slot-0 check, and a missing name goes straight to the
                // game's save.
                SaveGameManager.SaveToSlot((int)GameSetupManager.GetSelectedSaveId(),
                    PauseMenu._instance._saveMenu.GetCurrentGameSaveName());
                AutoSaver.Instance.Show(Plugin.Text(Plugin.CharacterSavedMessage, "CharacterSaved"));
            }
            catch (Exception e)
            {
                AutoSaver.Instance.Show(Plugin.Text(Plugin.FailedMessage, "Failed"));
                Plugin.Logger.LogError("Character save failed: " + e);
            }
        }
    }
}
