/*
 * Immutable record of one selectable variant, whose Amount may be null.
 */
namespace PribeVio.Configurator;

public sealed record TorchVariantChoice(
    string Key,
    string Label,
    decimal? Amount,
    bool Selected);
