/*
 * Immutable record of a station's selected options; being a record, it compares by value and
 * supports with-expressions.
 */
namespace PribeVio.Configurator;

public sealed record StationConfiguration(
    string? Camera,
    string? Cobot,
    string? CobotModel,
    string? Machine,
    string? MachineModel,
    bool Aluminium,
    bool Pulse,
    int MigFrame,
    string MigSeries,
    int TigFrame,
    bool CobotIsCustom,
    bool MachineIsCustom,
    string Monitor,
    bool Adaptive,
    bool Torch,
    string? TorchVariant,
    int? TorchAngle,
    string? Axis,
    TrackCounts? Track,
    string? Rotary);
