using ModelingEvolution.PropertyKinds;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace PribeVio.Configurator.Catalog;

/// <summary>
/// Reads a <see cref="PropertyKindRef"/> as the token it is. Write is the inverse, so a test can
/// round-trip.
/// </summary>
public sealed class PropertyKindYamlConverter : IYamlTypeConverter
{
    /// <summary>
    /// Only PropertyKindRef is handled; every other type keeps the default converter.
    /// </summary>
    public bool Accepts(Type type) => type == typeof(PropertyKindRef);

    /// <summary>
    /// Consumes exactly one scalar; a mapping or sequence in that place throws and the Read fails
    /// the whole file.
    /// </summary>
    public object? ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer) =>
        PropertyKindRef.Read(parser.Consume<Scalar>().Value);

    public void WriteYaml(IEmitter emitter, object? value, Type type, ObjectSerializer serializer) =>
        emitter.Emit(new Scalar(value is PropertyKindRef kind ? kind.Token : ""));
}
