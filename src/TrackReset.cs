namespace PribeVio.Configurator;

/// <summary>
/// What to tell the buyer when they ask for a rail longer than allowed:
/// the length they asked for, the maximum, and the length the rail was reset to.
/// </summary>
public sealed record TrackReset(long RequestedM, int MaxM, int ResetM);
