using HarmonyLib;
using Sons.Save;
using static BelneTro.SotfCommon.ModLog;

namespace PauseMenuSave
{
    /// <summary>
    /// At every save, has the game draw the save picture at full size without
    /// the upscaler, as it already does for FSR 3, while Enabled and
    /// WithoutUpscaler are on. Off, the game's answer stands.
    /// </summary>
    [HarmonyPatch(typeof(SaveGameManager), nameof(SaveGameManager.ThumbnailWithoutUpscaler))]
    internal static class Thumbnail
    {
        /// <summary>
        /// This can only force true. When the setting is off, the game's false stands.
        /// </summary>
        private static void Postfix(ref bool __result)
        {
            if (!Plugin.Enabled.Value || !Plugin.ThumbnailWithoutUpscaler.Value) return;
            Trace($"Save picture drawn at full size without the upscaler (game's answer: {__result}).");
            __result = true;
        }
    }
}
