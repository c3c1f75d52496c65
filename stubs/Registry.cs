// Stand-in for the current user's Windows registry: an in-memory hive with only the members that
// InstallerService calls. The test project compiles it; the program itself uses the real registry on Windows.
namespace Microsoft.Win32;

public static class Registry
{
    public static RegistryKey CurrentUser { get; } = new();
}

public enum RegistryValueKind
{
    None,
    DWord
}

public sealed class RegistryKey : IDisposable
{
    private readonly Dictionary<string, RegistryKey> _subKeys = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, object> _values = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The writable flag is ignored, so writes always succeed; the real registry throws
    /// UnauthorizedAccessException when writing a key opened read-only.
    /// </summary>
    public RegistryKey? OpenSubKey(string name, bool writable = false) => Walk(Split(name), create: false);

    public RegistryKey CreateSubKey(string subkey, bool writable = true) => Walk(Split(subkey), create: true)!;

    public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey)
    {
        var parts = Split(subkey);
        var parent = Walk(parts[..^1], create: false);
        if (parent?._subKeys.Remove(parts[^1]) != true && throwOnMissingSubKey)
            throw new ArgumentException($"Subkey '{subkey}' does not exist.");
    }

    public object? GetValue(string name) => _values.GetValueOrDefault(name);

    public void SetValue(string name, object value) => _values[name] = value;

    /// <summary>
    /// The kind is dropped here, unlike the real registry, which stores it.
    /// </summary>
    public void SetValue(string name, object value, RegistryValueKind valueKind) => SetValue(name, value);

    public void DeleteValue(string name, bool throwOnMissingValue = true)
    {
        if (!_values.Remove(name) && throwOnMissingValue)
            throw new ArgumentException($"No value named '{name}' exists.");
    }

    public string[] GetValueNames() => _values.Keys.ToArray();

    public void Dispose() { }

    private static string[] Split(string path) => path.Split('\\', StringSplitOptions.RemoveEmptyEntries);

    private RegistryKey? Walk(string[] parts, bool create)
    {
        var key = this;
        foreach (var part in parts)
        {
            if (!key._subKeys.TryGetValue(part, out var next))
            {
                if (!create) return null;
                key._subKeys[part] = next = new RegistryKey();
            }
            key = next;
        }
        return key;
    }
}
