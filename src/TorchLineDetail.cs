namespace PribeVio.Configurator;

/// <summary>
/// The torch's whole detail on its own line: which torch, at which settled
/// angle, with the torch itself to choose.
/// </summary>
public sealed record TorchLineDetail(
    string VariantKey,
    int Angle,
    string? AngleIdentity,
    int AngleDefault,
    int AngleMin,
    int AngleMax,
    IReadOnlyList<TorchVariantChoice> Choices);
