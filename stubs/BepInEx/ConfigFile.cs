// Stand-in for the BepInEx mod loader's settings: a .cfg file of [Section] blocks of "Key = value"
// lines, each under its description, read when the plug-in binds its entries and written back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly string path;
    private readonly Dictionary<string, string> savedValues = new Dictionary<string, string>();
    private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

    public ConfigFile(string path)
    {
        this.path = path;
        if (!File.Exists(path)) return;

        string section = "";
        foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
        {
            int equals = line.IndexOf('=');
            if (line.StartsWith("[") && line.EndsWith("]"))
                section = line.Substring(1, line.Length - 2);
            else if (!line.StartsWith("#") && equals > 0)
                savedValues[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    /// <summary>The value saved in the file is taken when there is one, else the default.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
    {
        ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
        if (savedValues.TryGetValue(section + "\n" + key, out string text))
        {
            try
            {
                entry.Load(text);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                Console.WriteLine($"[Warning:BepInEx] {section}.{key}: '{text}' is not a valid value; the default is used.");
            }
        }
        // Binding the same section and key twice adds a second entry and writes the key twice;
        // BepInEx returns the entry already bound.
        entries.Add(entry);
        Save();
        return entry;
    }

    internal void Save()
    {
        StringBuilder text = new StringBuilder();
        // Only bound entries are written, so a saved value that no entry binds is dropped from the
        // file; BepInEx writes such values back too.
        foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section))
        {
            text.AppendLine($"[{section.Key}]").AppendLine();
            foreach (ConfigEntryBase entry in section)
            {
                text.AppendLine("## " + entry.Description.Description);
                // No "# Setting type:" line is written here, unlike BepInEx.
                text.AppendLine("# Default value: " + entry.DefaultText);
                if (entry.Acceptable != null)
                    text.AppendLine("# Acceptable values: " + entry.Acceptable);
                text.AppendLine($"{entry.Key} = {entry.ValueText}").AppendLine();
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text.ToString());
    }
}

public abstract class ConfigEntryBase
{
    public string Section { get; protected set; }
    public string Key { get; protected set; }
    public ConfigDescription Description { get; protected set; }

    internal abstract string ValueText { get; }
    internal abstract string DefaultText { get; }
    internal abstract string Acceptable { get; }
}

public class ConfigEntry<T> : ConfigEntryBase
{
    private readonly ConfigFile file;
    private readonly T defaultValue;
    private T value;

    internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
    {
        this.file = file;
        Section = section;
        Key = key;
        Description = description;
        this.defaultValue = defaultValue;
        value = Clamp(defaultValue);
    }

    public event EventHandler SettingChanged;

    /// <summary>Setting it clamps the value, saves the file and raises SettingChanged when the value changes.</summary>
    public T Value
    {
        get => value;
        set
        {
            T clamped = Clamp(value);
            if (EqualityComparer<T>.Default.Equals(this.value, clamped)) return;
            this.value = clamped;
            file.Save();
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    internal void Load(string text) =>
        value = Clamp(typeof(T).IsEnum
            ? (T)Enum.Parse(typeof(T), text, true)
            : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));

    private T Clamp(T candidate) =>
        Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(candidate) : candidate;

    private static string Write(T v) => Convert.ToString(v, CultureInfo.InvariantCulture);

    internal override string ValueText => Write(value);
    internal override string DefaultText => Write(defaultValue);
    internal override string Acceptable =>
        typeof(T).IsEnum ? string.Join(", ", Enum.GetNames(typeof(T))) : Description.AcceptableValues?.ToString();
}

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    /// <summary>
    /// There is no check on the bounds here; BepInEx throws an ArgumentException unless the minimum
    /// is below the maximum.
    /// </summary>
    public AcceptableValueRange(T minValue, T maxValue)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public T MinValue { get; }
    public T MaxValue { get; }

    public override object Clamp(object value)
    {
        if (MinValue.CompareTo(value) > 0) return MinValue;
        if (MaxValue.CompareTo(value) < 0) return MaxValue;
        return value;
    }

    public override string ToString() => $"From {MinValue} to {MaxValue}";
}
