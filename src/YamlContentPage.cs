/*
 * Reads a loaded YAML document through dot-separated keys. Value walks nested dictionaries one
 * segment at a time, and Text, List and Section build on it. Section serializes the found subtree
 * again so the injected deserializer can map it into a typed object.
 */
using YamlDotNet.Serialization;

namespace PribeVio.Configurator;

/// <summary>
/// The one <see cref="IContentPage"/> shape: a loaded document, read through dot paths.
/// </summary>
internal sealed class YamlContentPage : IContentPage
{
    private readonly string _path;
    private readonly Dictionary<string, object?> _data;
    private readonly IDeserializer _deserializer;

    public YamlContentPage(string path, Dictionary<string, object?> data, IDeserializer deserializer)
    {
        _path = path;
        _data = data;
        _deserializer = deserializer;
    }

    /// <summary>
    /// A missing key or a null value throws, naming the file path.
    /// </summary>
    public string Text(string key) => Value(key)?.ToString()
        ?? throw new ConfiguratorContentException(_path, $"Content key '{key}' not found", null);

    /// <summary>
    /// A missing key or a non-list value gives an empty list, and null items become empty strings.
    /// </summary>
    public IReadOnlyList<string> List(string key) =>
        Value(key) is List<object?> items ? items.Select(x => x?.ToString() ?? "").ToList() : Array.Empty<string>();

    public T? Section<T>(string key) where T : class
    {
        var value = Value(key);
        if (value == null) return null;
        var inner = new SerializerBuilder().Build().Serialize(value);
        return _deserializer.Deserialize<T>(inner);
    }

    private object? Value(string key)
    {
        object? node = _data;
        foreach (var step in key.Split('.'))
        {
            // Both string-keyed and object-keyed maps are walked; reaching a list or scalar before
            // the last segment ends the walk with null.
            node = node switch
            {
                Dictionary<object, object> d when d.TryGetValue(step, out var v) => v,
                Dictionary<string, object?> d when d.TryGetValue(step, out var v) => v,
                _ => null,
            };
            if (node == null) return null;
        }
        return node;
    }
}
