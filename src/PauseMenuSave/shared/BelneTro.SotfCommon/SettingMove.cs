/// <summary>Move a setting of an older version to its new place, warning never.</summary>
/// <remarks>
/// When the place of a setting changes between two versions, the value already
/// written must be brought to its new place. This copies the value to its new
/// place, drops the old entry, and says nothing.
/// </remarks>
internal static class SettingMove
{
    /// <summary>
    /// Move the value of an old setting to its new place, only when it had been
    /// written. Call after the new place is bound: its value is set from the old
    /// one, and the old entry is removed from the file.
    /// </summary>
    /// <remarks>
    /// The old place is bound with a marker default, so its value tells whether
    /// it had been written. Saving is held back while this runs, and the file is
    /// saved only when a value was copied.
    /// </remarks>
    /// <param name="config">The config file, the plugin's <c>Config</c>.</param>
    /// <param name="oldSection">Section of the old place.</param>
    /// <param name="oldKey">Key of the old place.</param>
    /// <param name="to">
    /// The new place, as bound: its type and its range, refused like what the
    /// modder types, are its own.
    /// </param>
    internal static void Move(BepInEx.Configuration.ConfigFile config,
        string oldSection, string oldKey, BepInEx.Configuration.ConfigEntryBase to)
    {
        bool wasSaving = config.SaveOnConfigSet;
        config.SaveOnConfigSet = false;
        try
        {
            // A marker: when the old place was never written, it keeps this
            // value and nothing is copied.
            var old = config.Bind(oldSection, oldKey, "\x0001",
                "Old place of a moved setting.");
            bool present = old.Value != "\x0001";
            if (present)
                to.SetSerializedValue(old.GetSerializedValue());
            // Removed whether or not it had been written.
            config.Remove(old.Definition);
            if (present) config.Save();
        }
        finally { config.SaveOnConfigSet = wasSaving; }
    }
}
