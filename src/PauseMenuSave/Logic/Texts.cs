/*
 * Holds the mod's texts in twelve languages, each keyed by language code and then by one of five
 * keys, and resolves a key for a game locale. Get picks a language table by exact code, then by
 * the part before the first hyphen, and then falls back to English. It falls back to English again
 * for a single key that the chosen table lacks. SelfCheck reports every English key that another
 * language is missing.
 */
using System.Collections.Generic;

namespace PauseMenuSave.Logic
{
    /// <summary>The mod's own texts, in English and in the game's languages.</summary>
    internal static class Texts
    {
        /// <summary>Texts by language code, then by key.</summary>
        internal static readonly Dictionary<string, Dictionary<string, string>> All =
            new Dictionary<string, Dictionary<string, string>>
        {
            ["en"] = Language("Game saved", "No save slot yet: save once from the game's menu.",
                "Save failed", "Save", "Character saved"),
            ["fr"] = Language("Partie sauvegardée", "Pas encore d'emplacement : sauvegardez une fois depuis le menu du jeu.",
                "Échec de la sauvegarde", "Sauvegarder", "Personnage sauvegardé"),
            ["de"] = Language("Spiel gespeichert", "Noch kein Speicherplatz: einmal im Spielmenü speichern.",
                "Speichern fehlgeschlagen", "Speichern", "Charakter gespeichert"),
            ["es"] = Language("Partida guardada", "Aún no hay ranura: guarda una vez desde el menú del juego.",
                "Error al guardar", "Guardar", "Personaje guardado"),
            ["it"] = Language("Partita salvata", "Nessuno slot: salva una volta dal menu del gioco.",
                "Salvataggio non riuscito", "Salva", "Personaggio salvato"),
            ["pl"] = Language("Gra zapisana", "Brak miejsca zapisu: zapisz raz z menu gry.",
                "Zapis nieudany", "Zapisz", "Postać zapisana"),
            ["pt-BR"] = Language("Jogo salvo", "Sem espaço de salvamento: salve uma vez pelo menu do jogo.",
                "Falha ao salvar", "Salvar", "Personagem salvo"),
            ["ru"] = Language("Игра сохранена", "Нет слота: сохраните один раз через меню игры.",
                "Не удалось сохранить", "Сохранить", "Персонаж сохранён"),
            ["ja"] = Language("ゲームを保存しました", "スロットがありません：メニューから一度保存してください。",
                "保存に失敗しました", "保存", "キャラクターを保存しました"),
            ["ko"] = Language("게임이 저장되었습니다", "슬롯 없음: 게임 메뉴에서 한 번 저장하세요.",
                "저장 실패", "저장", "캐릭터가 저장되었습니다"),
            ["zh-Hans"] = Language("游戏已保存", "尚无存档位：请先从游戏菜单保存一次。",
                "保存失败", "保存", "角色已保存"),
            ["zh-Hant"] = Language("遊戲已儲存", "尚無存檔位：請先從遊戲選單儲存一次。",
                "儲存失敗", "儲存", "角色已儲存"),
        };

        /// <summary>
        /// Builds one language's table so that every language gets the same five keys. Callers must
        /// pass the texts in this parameter order, since they are matched by position and not by
        /// key.
        /// </summary>
        private static Dictionary<string, string> Language(string saved, string noSlot,
            string failed, string button, string characterSaved) =>
            new Dictionary<string, string>
            {
                ["Saved"] = saved,
                ["NoSlot"] = noSlot,
                ["Failed"] = failed,
                ["Button"] = button,
                ["CharacterSaved"] = characterSaved
            };

        /// <summary>
        /// The text for the key in the game's language: the exact code, then its
        /// language part ("fr-CA" gives "fr"), else English.
        /// </summary>
        internal static string Get(string localeCode, string key)
        {
            // For example, "pt-PT" has no exact entry and its part "pt" has none either, so
            // English is used, while "zh-Hans" matches directly. A null code gives null from both
            // lookups, through Find's null check and the ?. operator.
            var texts = Find(localeCode) ?? Find(localeCode?.Split('-')[0]) ?? All["en"];
            // A key that the chosen language lacks falls back to English. A key that English also
            // lacks throws KeyNotFoundException.
            return texts.TryGetValue(key, out string text) ? text : All["en"][key];
        }

        /// <summary>
        /// Returns null instead of throwing for a null or unknown code, so that Get can chain its
        /// lookups with ??.
        /// </summary>
        private static Dictionary<string, string> Find(string code) =>
            code != null && All.TryGetValue(code, out var texts) ? texts : null;

        /// <summary>
        /// Warns, through Plugin.Logger as ModLog is not set up yet, of each key
        /// of English that a language lacks.
        /// </summary>
        internal static void SelfCheck()
        {
            // English is checked against itself too, which never warns. Keys that exist only in
            // another language are not reported.
            foreach (var language in All)
                foreach (string key in All["en"].Keys)
                    if (!language.Value.ContainsKey(key))
                        Plugin.Logger.LogWarning($"Text '{key}' missing in language"
                            + $" '{language.Key}': English is used.");
        }
    }
}
