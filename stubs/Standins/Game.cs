// Stand-in for the game, Sons of the Forest: plain state that the host sets,
// and the game's own save, with only the members that the mod calls.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Sons.Gameplay.GameSetup;
using Sons.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Sons
{
    /// <summary>What the game shows or writes, for the host to print.</summary>
    public static class Game
    {
        public static event Action<string> Shows;

        internal static void Show(string what) => Shows?.Invoke(what);
    }
}

namespace TheForest.Utils
{
    public enum PlayerViews { World, Inventory, Book, Loading }

    public class PlayerInventory;

    public class Vitals
    {
        public bool Alive = true;

        public bool IsAlive() => Alive;
    }

    public class PlayerStats
    {
        public bool Dead;
        public bool Dying;
        public bool PlayerIsDowned;

        public bool IsDead() => Dead;
        public bool IsDying() => Dying;
    }

    public static class LocalPlayer
    {
        /// <summary>Null with no player in a world.</summary>
        public static PlayerInventory Inventory;
        public static Vitals Vitals;
        public static PlayerStats Stats;
        public static PlayerViews CurrentView;

        public static bool IsInWorld => Inventory != null && CurrentView == PlayerViews.World;
    }
}

namespace Sons.Gui
{
    public class SaveMenu
    {
        public string CurrentGameSaveName;

        public string GetCurrentGameSaveName() => CurrentGameSaveName;
    }

    public class PauseMenu
    {
        public static bool IsActive;
        public static PauseMenu _instance;

        public SaveMenu _saveMenu = new();
        /// <summary>The bar, whose children are its entries from the left.</summary>
        public Transform _bar = new GameObject("Bar").transform;
        /// <summary>The bar's entry that opens the save menu.</summary>
        public GameObject _saveEntry;

        public PauseMenu()
        {
            foreach (string label in new[] { "Resume", "Save", "Options", "Quit" })
            {
                var entry = new GameObject(label);
                entry.AddComponent<Button>();
                entry.AddComponent<TextMeshProUGUI>().text = label;
                entry.transform.SetParent(_bar);
                if (label == "Save") _saveEntry = entry;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open() => IsActive = true;
    }

    public class HudGui
    {
        public static HudGui _instance;

        public void DisplayGeneralMessage(string text, float seconds) =>
            Game.Show($"HUD: {text} ({seconds} s)");
    }
}

namespace Sons.Save
{
    public enum SaveGameType { SinglePlayer, MultiplayerClient }

    public enum Upscaler { None, Dlss, Fsr3, Dynamic }

    public static class SaveGameManager
    {
        /// <summary>The folder of the numbered slot folders, set by the host.</summary>
        public static string SavesFolder;
        /// <summary>The game's upscaler setting, and the share of the screen it renders.</summary>
        public static Upscaler Upscaler;
        public static float RenderScale = 0.5f;

        /// <summary>Whether the save picture is drawn at full size without the upscaler.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ThumbnailWithoutUpscaler() => Upscaler is Upscaler.None or Upscaler.Fsr3;

        public static void SaveToSlot(int slot, string name) =>
            Save(Path.Combine(SavesFolder, slot.ToString()), name, BoltNetwork.isClient);

        /// <summary>
        /// Writes the save's file into dir, only the player's on a guest, and
        /// its picture, a placeholder that records its size, then shows the
        /// game's own "Game Saved".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Save(string dir, string name, bool savePlayerOnly)
        {
            string what = savePlayerOnly ? "player only" : "world and player";
            float scale = ThumbnailWithoutUpscaler() ? 1f : RenderScale;
            string picture = $"{Screen.width * scale}x{Screen.height * scale}";
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Save.txt"), $"{name}\n{what}\n");
            File.WriteAllText(Path.Combine(dir, "Thumbnail.txt"), picture);
            Game.Show($"save written: slot folder {Path.GetFileName(dir)}, '{name}', {what}, picture {picture}");
            HudGui._instance?.DisplayGeneralMessage(
                LocalizationSettings.StringDatabase.GetLocalizedString("ScreenPrompts", "GAME_SAVED"), 3f);
        }
    }

    public static class CoopSaveUtils
    {
        public static uint GetSaveIdForGuid(SaveGameType type, string guid) =>
            GameSetupManager.GetSelectedSaveId();
    }
}

namespace Sons.Gameplay.GameSetup
{
    public static class GameSetupManager
    {
        /// <summary>The slot the world was loaded from, 0 for a new game.</summary>
        public static uint SelectedSaveId;

        public static uint GetSelectedSaveId() => SelectedSaveId;

        public static Sons.Save.SaveGameType GetSaveGameType() =>
            BoltNetwork.isClient ? Sons.Save.SaveGameType.MultiplayerClient : Sons.Save.SaveGameType.SinglePlayer;
    }
}

namespace Sons.Multiplayer
{
    public static class CoopLobbyManager
    {
        public static string ActiveGuid() => "local";
    }
}

public static class BoltNetwork
{
    public static bool isClient;
}
