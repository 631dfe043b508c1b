namespace PribeVio.Configurator;

/// <summary>
/// The MIG step's answer, derived from the two facets the buyer checks.
///
/// <c>Q</c> is the aluminium torch and wins over pulse; <c>P</c> is pulse without aluminium;
/// <c>D</c> is the standard torch. Derived once, here, so every surface that needs the answer reads it rather
/// than re-deriving it from raw checkbox values.
/// </summary>
public static class MigResolver
{
    public const string Aluminium = "Q";
    public const string Pulse = "P";
    public const string Standard = "D";

    /// <summary>
    /// Aluminium decides first, so pulse is ignored whenever aluminium is checked: (true, true)
    /// gives Q, (false, true) gives P, (false, false) gives D.
    /// </summary>
    public static string Letter(bool aluminium, bool pulse) =>
        aluminium ? Aluminium : pulse ? Pulse : Standard;

    /// <summary>The letters a buyer with or without the aluminium facet can stand on.</summary>
    public static string[] LettersFor(bool aluminium) =>
        aluminium ? [Aluminium] : [Standard, Pulse];

    /// <summary>The facets a buyer resting on <paramref name="letter"/> is shown.</summary>
    /// <param name="currentPulse">The pulse facet kept when the letter is aluminium.</param>
    public static (bool Aluminium, bool Pulse) FacetsFor(string letter, bool currentPulse)
    {
        // Any letter other than Q or P, including an unknown one, falls through to the standard
        // torch's facets.
        switch (letter)
        {
            // Q does not fix pulse, so the buyer's current pulse choice is carried over unchanged.
            case Aluminium: return (true, currentPulse);
            case Pulse: return (false, true);
            default: return (false, false);
        }
    }
}
