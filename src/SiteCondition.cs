namespace PribeVio.Configurator;

/// <summary>
/// The buyer's answer to the installation-readiness question, in the order of
/// <see cref="StationSelection"/>'s site names: met, not_met, unsure.
/// </summary>
public enum SiteCondition
{
    Met,
    NotMet,
    Unsure,
}
