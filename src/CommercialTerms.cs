/*
 * Immutable record grouping currency, site condition and license, compared by value.
 */
namespace PribeVio.Configurator;

public sealed record CommercialTerms(
    string Currency,
    SiteCondition Site,
    string License);
