namespace PribeVio.Configurator;

/// The specification text of a standard feature enabled by the current selection —
/// shown beneath the specification, never in the line list. Currency-free by
/// construction: the same text applies in every currency.
public sealed record SpecDisclosure(string FeatureKey, string FeatureName, string Text);
