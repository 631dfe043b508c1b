namespace PribeVio.Configurator;

/// <summary>
/// The configurator's steps, in the order the buyer walks them. The order is
/// <see cref="StationSelection"/>'s step names: camera, cobot, axis, machine, review.
/// </summary>
public enum ConfiguratorStep
{
    Camera,
    Cobot,
    Axis,
    Machine,
    Review,
}
