// Stand-in for the ConditionalConfigSync mod, which syncs settings from the server. There is no
// network here: it keeps the lock entry and each registered entry with its mode, and every instance
// made, so the host side can see what a mod registered.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ConditionalConfigSync;

public enum ModRequirementMode
{
    CheckIfPresent
}

public enum ConfigSyncMode
{
    ServerControlled,
    ClientControlled
}

public class ConfigSync
{
    public static readonly List<ConfigSync> Instances = new List<ConfigSync>();

    public ConfigSync(string name)
    {
        Name = name;
        Instances.Add(this);
    }

    public string Name { get; }
    public string DisplayName { get; set; }
    public string CurrentVersion { get; set; }
    public string MinimumRequiredVersion { get; set; }
    public bool ModRequired { get; set; }
    public ModRequirementMode ModRequirementMode { get; set; }

    /// <summary>While this entry is on, server-controlled entries take the server's values only.</summary>
    public ConfigEntry<bool> LockingEntry { get; private set; }
    public Dictionary<ConfigEntryBase, ConfigSyncMode> Entries { get; } = new Dictionary<ConfigEntryBase, ConfigSyncMode>();

    public void AddLockingConfigEntry(ConfigEntry<bool> lockingEntry) => LockingEntry = lockingEntry;

    public void AddConfigEntry<T>(ConfigEntry<T> entry, ConfigSyncMode mode) => Entries[entry] = mode;
}
