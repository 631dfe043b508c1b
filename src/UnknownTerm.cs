/*
 * Immutable step key and title pair, built for each unpriced quote line.
 */
namespace PribeVio.Configurator;

public sealed record UnknownTerm(string StepKey, string Title);
