using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BelneTro.SotfCommon
{
    /// <summary>Shared diagnostics writing, one boolean test when off.</summary>
    internal static class ModLog
    {
        private static ManualLogSource _log;

        /// <summary>The mod's diagnostics flag. Read live: flips without a reload.</summary>
        private static ConfigEntry<bool> _full;

        /// <summary>Keys already written by <see cref="Once"/>.</summary>
        private static readonly HashSet<string> _once = new HashSet<string>();
        /// <summary>Last traced state, per object and per question.</summary>
        private static readonly Dictionary<(int, string), int> _state =
            new Dictionary<(int, string), int>();

        /// <summary>Called once, at Load, with the mod's diagnostics flag.</summary>
        internal static void Init(ManualLogSource log, ConfigEntry<bool> full)
        {
            _log = log;
            _full = full;
        }

        /// <summary>True when the optional <c>FullLogging</c> setting is on.</summary>
        internal static bool Full => _full.Value;

        /// <summary>One trace line, written only when FullLogging is on.</summary>
        internal static void Trace(string message)
        {
            if (_full.Value) _log.LogInfo(message);
        }

        /// <summary>
        /// True only when <paramref name="state"/> is not what was already
        /// traced for this object and this question, and the trace is on.
        /// </summary>
        internal static bool Changed(int id, string what, int state)
        {
            if (!_full.Value) return false;
            if (_state.TryGetValue((id, what), out int before) && before == state)
                return false;
            _state[(id, what)] = state;
            return true;
        }

        /// <summary>
        /// Once per session, whatever the FullLogging setting says.
        /// </summary>
        internal static void Once(string key, string message,
            LogLevel level = LogLevel.Info)
        {
            if (_once.Add(key)) _log.Log(level, message);
        }
    }
}
