using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace PribeVio.Configurator;

/// <summary>One station's configurator state. Immutable.</summary>
public sealed record StationSelection(
    ConfiguratorStep Step,
    string Camera,
    string Cobot,
    string? CobotModel,
    string Machine,
    string? MachineModel,
    bool Aluminium,
    bool Pulse,
    int MigFrame,
    string MigSeries,
    int TigFrame,
    bool CobotIsCustom,
    bool MachineIsCustom,
    string Currency,
    SiteCondition Site,
    string Monitor,
    bool Adaptive,
    string License)
{
    private static readonly string[] StepNames = ["camera", "cobot", "axis", "machine", "review"];

    /// <summary>The vision screens offered.</summary>
    public static readonly string[] MonitorSizes = ["monitor_15", "monitor_22", "monitor_27"];

    public static class VisionDefaults
    {
        public const string Monitor = "monitor_22";
    }

    public const string StepKey = "step";
    public const string CameraKey = "cam";
    public const string CobotKey = "cobot";
    public const string CobotModelKey = "cobot_model";
    public const string MachineKey = "machine";
    public const string MachineModelKey = "machine_model";
    public const string AluminiumKey = "alu";
    public const string PulseKey = "pulse";
    public const string MigFrameKey = "frame";
    public const string MigSeriesKey = "series";
    public const string TigFrameKey = "tig";
    public const string CurrencyKey = "currency";
    public const string BoostKey = "boost";
    public const string SiteKey = "site";
    public const string MonitorKey = "mon";
    public const string AdaptiveKey = "ai";
    public const string LicenseKey = "lic";
    public const string TorchKey = "torch";
    public const string TorchVariantKey = "torch_var";
    public const string TorchAngleKey = "torch_angle";
    public const string LicenseCloud = "cloud";
    public const string LicensePerpetual = "perpetual";
    // The honest third state: no licence at all.
    public const string LicenseNone = "none";
    public const string NoMonitor = "none";
    public const string CobotCustomKey = "cobot_new";
    public const string MachineCustomKey = "machine_new";
    private static readonly string[] SiteNames = ["met", "not_met", "unsure"];

    /// <summary>The exact option set the site question offers — the analytics whitelist.</summary>
    public static IReadOnlyList<SiteCondition> SiteAnswers { get; } =
        [SiteCondition.Met, SiteCondition.NotMet, SiteCondition.Unsure];

    public ConfiguratorStep Step { get; init; } = Step;
    public string Camera { get; init; } = Camera;
    public string Cobot { get; init; } = Cobot;
    public string? CobotModel { get; init; } = CobotModel;
    public string Machine { get; init; } = Machine;
    public string? MachineModel { get; init; } = MachineModel;
    public bool Aluminium { get; init; } = Aluminium;
    public bool Pulse { get; init; } = Pulse;
    public int MigFrame { get; init; } = MigFrame;
    public string MigSeries { get; init; } = MigSeries;
    public int TigFrame { get; init; } = TigFrame;
    public bool CobotIsCustom { get; init; } = CobotIsCustom;
    public bool MachineIsCustom { get; init; } = MachineIsCustom;
    public string Currency { get; init; } = Currency;
    public SiteCondition Site { get; init; } = Site;
    public string Monitor { get; init; } = Monitor;
    public bool Adaptive { get; init; } = Adaptive;
    public string License { get; init; } = License;

    /// <summary>Edit mode: the caller's token, echoed back verbatim. Null on a fresh configuration.</summary>
    public string? EditToken { get; init; }

    /// <summary>Edit mode: the ID in the footer, for display only; the token is the credential.</summary>
    public string? EditRoutingId { get; init; }

    /// <summary>Edit mode: how many lines the quote being worked on held.</summary>
    public int CarriedLines { get; init; }

    /// <summary>Edit mode, B: the quote's customer company, carried through untouched.</summary>
    public string? EditCompany { get; init; }

    /// <summary>A revision, signalled by the presence of both halves of the edit handle.</summary>
    public bool IsUpdateMode => EditToken is not null && EditRoutingId is not null;

    /// <summary>A torch section is printed.</summary>
    public bool Torch { get; init; } = true;

    /// <summary>The torch section's variant, the key the form submits; null when the section is off.</summary>
    public string? TorchVariant { get; init; }

    /// <summary>The torch section's angle in degrees; null when the section is off.</summary>
    public int? TorchAngle { get; init; }

    /// <summary>
    /// Joins the selection's fields with the torch and axis fields; Of splits them back, so a field
    /// added to one needs adding to the other.
    /// </summary>
    public StationConfiguration Configuration => new(
        Camera, Cobot, CobotModel, Machine, MachineModel,
        Aluminium, Pulse, MigFrame, MigSeries, TigFrame,
        CobotIsCustom, MachineIsCustom, Monitor, Adaptive, Torch, TorchVariant, TorchAngle,
        Axis, Track, Rotary);

    public CommercialTerms Terms => new(Currency, Site, License);

    public static StationSelection Of(
        ConfiguratorStep step, StationConfiguration configuration, CommercialTerms terms) => new(
        step,
        configuration.Camera, configuration.Cobot, configuration.CobotModel,
        configuration.Machine, configuration.MachineModel,
        configuration.Aluminium, configuration.Pulse,
        configuration.MigFrame, configuration.MigSeries, configuration.TigFrame,
        configuration.CobotIsCustom, configuration.MachineIsCustom,
        terms.Currency, terms.Site, configuration.Monitor, configuration.Adaptive, terms.License)
    {
        Torch = configuration.Torch,
        TorchVariant = configuration.TorchVariant,
        TorchAngle = configuration.TorchAngle,
        Axis = configuration.Axis,
        Track = configuration.Track,
        Rotary = configuration.Rotary
    };

    /// <summary>Drops the fitted handle. Fixing a cart's own spec challenges the whole order and stops being a revision.</summary>
    public StationSelection WithoutEditContext() =>
        EditToken is null && EditRoutingId is null && CarriedLines == 0 && EditCompany is null
            ? this
            : this with { EditToken = null, EditRoutingId = null, CarriedLines = 0, EditCompany = null };

    /// <summary>A <c>/try</c> is a revision exactly when it looks like one — no separate switch.</summary>
    public static bool IsUpdateModeRequest(IQueryCollection query) =>
        query is not null &&
        LooksLikeEditToken(query[EditKey]) && LooksLikeEditRoutingId(query[EditRoutingKey]);

    // Only the shape is checked here; the authenticated lookup is what decides.
    public static bool LooksLikeEditToken(string? candidate) => LooksLikeBase64Url(candidate, EditTokenLength);
    public static bool LooksLikeEditRoutingId(string? candidate) => LooksLikeBase64Url(candidate, EditRoutingIdLength);

    private static bool LooksLikeBase64Url(string? candidate, int length)
    {
        // The length check comes first, so a null or a wrong-length string is refused before any
        // character is read.
        if (candidate is null || candidate.Length != length) return false;
        foreach (var character in candidate)
        {
            // Only A-Z, a-z, 0-9, '-' and '_' pass; base64url padding '=' is refused.
            if (!char.IsAsciiLetterOrDigit(character) && character != '-' && character != '_') return false;
        }

        return true;
    }

    /// <summary>Boost exists only inside the cloud mode — one select for customer and operator alike.</summary>
    public bool Boost => Adaptive && License == LicenseCloud;

    /// <summary>
    /// The enum's values must follow StepNames in order; a value past the array throws.
    /// </summary>
    public static string StepName(ConfiguratorStep step) => StepNames[(int)step];

    public static StationSelection Defaults(ConfiguratorStructure structure, string language)
    {
        var mig = structure.Resolvers.Mig.Default;
        // Licence defaults to the cloud station — the intended fit — unless the rule
        // declares otherwise (a pure-robot structure has no addon step, so the safe
        // perpetual default is explicit). Boost rides along in cloud.
        var defaults = new StationSelection(
            Step: ConfiguratorStep.Camera,
            Camera: structure.Step("camera")?.Default?.Key ?? "",
            Cobot: structure.Step(CobotKey)?.Default?.Key ?? "",
            CobotModel: null,
            Machine: structure.Step(MachineKey)?.Default?.Key ?? "",
            MachineModel: null,
            Aluminium: mig.Aluminium,
            Pulse: mig.Pulse,
            MigFrame: mig.Frame,
            MigSeries: mig.Series,
            TigFrame: structure.Resolvers.Tig.DefaultFrame,
            CobotIsCustom: false,
            MachineIsCustom: false,
            Currency: structure.CurrencyFor(language).Default,
            Site: structure.Installation?.DefaultSite ?? SiteCondition.Met,
            Monitor: VisionDefaults.Monitor,
            Adaptive: true,
            License: structure.Addon?.DefaultOn ?? true ? LicenseCloud : LicensePerpetual)
        {
            // The torch section defaults on with its first variant and the variant's
            // own suggested angle; a rule set with no torch section has no defaults to give.
            TorchVariant = structure.Torch is { IsOn: true } torch ? torch.DeclaredVariants.First().Key : null,
            TorchAngle = structure.Torch is { IsOn: true } section ? section.Angle.Default : null
        };
        // The axis fields are filled after the main defaults, so Parse's WithAxisFrom starts from
        // the structure's axis defaults.
        return AxisDefaults(structure, defaults);
    }

    /// <summary>Reads a query string. Anything missing or unrecognised falls back to its default.</summary>
    public static StationSelection Parse(IQueryCollection query, ConfiguratorStructure structure, string language)
    {
        var defaults = Defaults(structure, language);
        var parsed = defaults with
        {
            Step = ParseStep(query[StepKey], defaults.Step),
            Camera = ParseOption(query[CameraKey], structure.Step("camera"), defaults.Camera),
            Cobot = ParseOption(query[CobotKey], structure.Step(CobotKey), defaults.Cobot),
            CobotModel = ParseFreeText(query[CobotModelKey]),
            Machine = ParseOption(query[MachineKey], structure.Step(MachineKey), defaults.Machine),
            MachineModel = ParseFreeText(query[MachineModelKey]),
            Aluminium = ParseFlag(query[AluminiumKey], defaults.Aluminium),
            Pulse = ParseFlag(query[PulseKey], defaults.Pulse),
            MigFrame = ParseFrame(query[MigFrameKey], structure.Resolvers.Mig.Frames, defaults.MigFrame),
            MigSeries = ParseSeries(query[MigSeriesKey], structure.Resolvers.Mig.Series, defaults.MigSeries),
            TigFrame = ParseFrame(query[TigFrameKey], structure.Resolvers.Tig.Frames, defaults.TigFrame),
            CobotIsCustom = ParseFlag(query[CobotCustomKey], defaults.CobotIsCustom),
            MachineIsCustom = ParseFlag(query[MachineCustomKey], defaults.MachineIsCustom),
            Currency = structure.CurrencyFor(language).Normalise(query[CurrencyKey]),
            Site = ParseSite(query[SiteKey], defaults.Site),
            Monitor = ParseMonitor(query[MonitorKey], defaults.Monitor),
            Adaptive = ParseFlag(query[AdaptiveKey], defaults.Adaptive),
            // Explicit licence wins; otherwise degrade from the old Boost flag (no
            // cloud licence's controls → perpetual).
            License = query[LicenseKey].Count > 0
                ? ParseLicense(query[LicenseKey], defaults.License)
                : ParseFlag(query[BoostKey], defaults.Boost) ? LicenseCloud : LicensePerpetual,
            Torch = ParseFlag(query[TorchKey], !IsUpdateModeRequest(query) && defaults.Torch),
            TorchVariant = ParseTorchVariant(query[TorchVariantKey], structure.Torch, IsUpdateModeRequest(query) ? null : defaults.TorchVariant),
            TorchAngle = ParseTorchAngle(query[TorchAngleKey], structure.Torch, defaults.TorchAngle),
            EditToken = LooksLikeEditToken(query[EditKey]) ? query[EditKey].ToString() : null,
            EditRoutingId = LooksLikeEditRoutingId(query[EditRoutingKey]) ? query[EditRoutingKey].ToString() : null,
            CarriedLines = int.TryParse(query[CarriedKey], NumberStyles.None, CultureInfo.InvariantCulture, out var carried) && carried is >= 0 and <= 99
                ? carried : 0,
            EditCompany = query[CompanyKey].ToString().Trim() is { Length: > 0 and <= MaxCompanyLength } company ? company : null
        };
        // The axis is read before the mig pair rule runs, and the pair rule runs last so it sees
        // the final frame, pulse and aluminium.
        return parsed.WithAxisFrom(query, structure).WithOfferedMigPair(structure);
    }

    private static string ParseMonitor(string? value, string fallback)
    {
        if (string.IsNullOrWhiteSpace(value)) return fallback;
        // Matches NoMonitor case-insensitively and always returns the lower-case form.
        if (string.Equals(value, "none", StringComparison.OrdinalIgnoreCase)) return "none";
        // An unrecognised monitor size keeps the fallback, like every other unknown value.
        return MonitorSizes.FirstOrDefault(s => string.Equals(s, value, StringComparison.OrdinalIgnoreCase)) ?? fallback;
    }

    // Three values. Unknown input keeps the fallback.
    private static string ParseLicense(string? value, string fallback)
    {
        if (string.Equals(value, LicensePerpetual, StringComparison.OrdinalIgnoreCase)) return LicensePerpetual;
        if (string.Equals(value, LicenseCloud, StringComparison.OrdinalIgnoreCase)) return LicenseCloud;
        if (string.Equals(value, LicenseNone, StringComparison.OrdinalIgnoreCase)) return LicenseNone;
        return fallback;
    }

    public string ToQuery()
    {
        var parts = new List<KeyValuePair<string, string>>
        {
            new(StepKey, StepName(Step)),
            new(CameraKey, Camera),
            new(CobotKey, Cobot)
        };
        if (!string.IsNullOrWhiteSpace(CobotModel)) parts.Add(new(CobotModelKey, CobotModel!));
        parts.Add(new(MachineKey, Machine));
        if (!string.IsNullOrWhiteSpace(MachineModel)) parts.Add(new(MachineModelKey, MachineModel!));
        parts.Add(new(AluminiumKey, Aluminium ? "1" : "0"));
        parts.Add(new(PulseKey, Pulse ? "1" : "0"));
        parts.Add(new(MigFrameKey, MigFrame.ToString(CultureInfo.InvariantCulture)));
        parts.Add(new(MigSeriesKey, MigSeries));
        parts.Add(new(TigFrameKey, TigFrame.ToString(CultureInfo.InvariantCulture)));
        parts.Add(new(CobotCustomKey, CobotIsCustom ? "1" : "0"));
        parts.Add(new(MachineCustomKey, MachineIsCustom ? "1" : "0"));
        parts.Add(new(CurrencyKey, Currency));
        // Boost is still written next to lic for links read by the older boost rule; Parse lets
        // lic win when both are present.
        parts.Add(new(BoostKey, Boost ? "on" : "off"));
        parts.Add(new(SiteKey, SiteName(Site)));
        parts.Add(new(MonitorKey, Monitor));
        parts.Add(new(AdaptiveKey, Adaptive ? "on" : "off"));
        parts.Add(new(LicenseKey, License));
        parts.Add(new(TorchKey, Torch ? "on" : "off"));
        // The angle is written only together with a variant, so an angle with no variant never
        // reaches the link.
        if (TorchVariant is not null)
        {
            parts.Add(new(TorchVariantKey, TorchVariant));
            if (TorchAngle is { } angle) parts.Add(new(TorchAngleKey, angle.ToString(CultureInfo.InvariantCulture)));
        }

        AddAxisParts(parts);
        // Edit details are written only when both token and routing ID are set; CarriedLines 0 and
        // a null company are left out.
        if (IsUpdateMode)
        {
            parts.Add(new(EditKey, EditToken!));
            parts.Add(new(EditRoutingKey, EditRoutingId!));
            if (CarriedLines > 0) parts.Add(new(CarriedKey, CarriedLines.ToString(CultureInfo.InvariantCulture)));
            if (EditCompany is not null) parts.Add(new(CompanyKey, EditCompany));
        }
        // Space encodes as %20, not '+': a '+' names no unit anywhere in this
        // product and read exactly like a stray plus.
        var query = "";
        // AddQueryString adds '?' before the first pair and '&' before the rest and escapes each
        // key and value; a null value is written as an empty one.
        foreach (var part in parts) query = QueryHelpers.AddQueryString(query, part.Key, part.Value ?? "");
        return query;
    }

    public string ToUrl(string path) => path + ToQuery();

    public StationSelection WithStep(ConfiguratorStep step) => this with { Step = step };

    /// <summary>Chooses one option for a step, by step and option key.</summary>
    public StationSelection WithOption(string stepKey, string optionKey) => stepKey switch
    {
        "camera" => this with { Camera = optionKey },
        CobotKey => this with { Cobot = optionKey },
        MachineKey => this with { Machine = optionKey },
        AxisKey => this with { Axis = optionKey },
        _ => this
    };

    private static ConfiguratorStep ParseStep(string? value, ConfiguratorStep fallback)
    {
        if (string.IsNullOrWhiteSpace(value)) return fallback;
        // Step names are matched before numbers, so a name always wins.
        for (var index = 0; index < StepNames.Length; index++)
            if (string.Equals(StepNames[index], value, StringComparison.OrdinalIgnoreCase))
                return (ConfiguratorStep)index;
        // A 1-based number also arrives from the progress bar and from the API.
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)
               && number is >= 1 && number <= StepNames.Length
            ? (ConfiguratorStep)(number - 1)
            : fallback;
    }

    private static string? ParseOption(string? value, StepDefinition? step, string? fallback) =>
        step?.Option(value)?.Key ?? fallback;

    // The torch section reads exclusively through the declared variants and their
    // declared angle sets — an unknown answer falls back, never reaches a screen.
    private static string? ParseTorchVariant(string? value, TorchDefinition? torch, string? fallback)
    {
        // With no torch section switched on, variant and angle are null whatever the query says.
        if (torch is not { IsOn: true }) return null;
        return torch.Variant(value)?.Key ?? fallback;
    }

    private static int? ParseTorchAngle(string? value, TorchDefinition? torch, int? fallback)
    {
        if (torch is not { IsOn: true }) return null;
        // An angle outside the declared set, or written with a sign, keeps the fallback angle.
        return int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var angle)
               && torch.Angle.Accepts(angle)
            ? angle
            : fallback;
    }

    /// <summary>
    /// The selection's own fields, leaving out <paramref name="except"/>. Every renderer that must fold
    /// something alongside the answer writes its query string once, here, rather than keeping its own
    /// copy of the list.
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> ToFields(IEnumerable<string> except)
    {
        var owned = new HashSet<string>(except, StringComparer.Ordinal);
        // Goes through ToQuery and ParseQuery so the fields match the link exactly, including
        // left-out optional keys.
        foreach (var pair in QueryHelpers.ParseQuery(ToQuery()))
            if (!owned.Contains(pair.Key)) yield return new(pair.Key, pair.Value.ToString());
    }

    /// <summary>
    /// Flag matching is exact and case-sensitive: "On" or "TRUE" keep the fallback.
    /// </summary>
    private static bool ParseFlag(string? value, bool fallback) => value switch
    {
        "true" or "yes" or "on" or "1" => true,
        "off" or "no" or "false" or "0" => false,
        _ => fallback
    };

    public static SiteCondition ParseSite(string? value, SiteCondition fallback)
    {
        for (var index = 0; index < SiteNames.Length; index++)
            if (string.Equals(SiteNames[index], value, StringComparison.OrdinalIgnoreCase))
                return (SiteCondition)index;
        return fallback;
    }

    /// <summary>
    /// Site values must follow SiteNames in order: met, not_met, unsure.
    /// </summary>
    public static string SiteName(SiteCondition site) => SiteNames[(int)site];

    /// <summary>
    /// A frame not in the allowed list keeps the fallback, even when it is a valid number.
    /// </summary>
    private static int ParseFrame(string? value, List<int> allowed, int fallback) =>
        int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var frame) && allowed.Contains(frame)
            ? frame
            : fallback;

    /// <summary>The MIG series reads exclusively through the declared rule list's own answers.</summary>
    private static string ParseSeries(string? value, IReadOnlyList<string> offered, string fallback) =>
        string.IsNullOrEmpty(value)
            ? fallback
            : offered.FirstOrDefault(s => string.Equals(s, value, StringComparison.OrdinalIgnoreCase)) ?? fallback;

    // Free text: trimmed, length-capped, forwarded verbatim. An empty value means "no model given".
    private static string? ParseFreeText(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        var text = value.Trim();
        // Free text over 120 characters is cut to the first 120, unlike the company, which is
        // dropped.
        return text.Length <= MaxFreeTextLength ? text : text[..MaxFreeTextLength];
    }

    // ---- External axis -----------------------------------------------------------
    public const int MaxFreeTextLength = 120;
    public const string AxisKey = "axis";
    public const string RotaryKey = "rot";

    /// <summary>Edit mode: the caller's token, the credential for a revision.</summary>
    public const string EditKey = "edit";

    /// <summary>Edit mode's server-assigned ID for display — holds no authority.</summary>
    public const string EditRoutingKey = "r";

    /// <summary>Edit mode: how many lines the carried quote held (0 = not carried).</summary>
    public const string CarriedKey = "carried";

    /// <summary>Edit mode, B: the quote's customer company, carried through so a revision fields somebody rather than a blind ID.</summary>
    public const string CompanyKey = "company";

    /// <summary>Longer than a real company name, short enough to refuse as free text.</summary>
    public const int MaxCompanyLength = 200;

    public static readonly string[] TrackSectionKeys = ["seg3", "seg4"];

    /// <summary>The edit token's length in base64url characters — the single credential a customer holds.</summary>
    public const int EditTokenLength = 43;

    /// <summary>The routing ID's length in base64url characters: display only, never a credential.</summary>
    public const int EditRoutingIdLength = 22;
    public string Rotary { get; init; } = "";
    public string Axis { get; init; } = "";
    public TrackCounts Track { get; init; } = TrackCounts.Empty;
    public long? TrackResetFromM { get; init; }
    public bool IsTrack => string.Equals(Axis, "track", StringComparison.OrdinalIgnoreCase);
    public bool IsRotary => string.Equals(Axis, "rotary", StringComparison.OrdinalIgnoreCase);

    private static StationSelection AxisDefaults(ConfiguratorStructure structure, StationSelection selection) =>
        selection with
        {
            Axis = structure.Step(AxisKey)?.Default?.Key ?? "",
            Track = structure.ExternalAxis.Track.Defaults,
            Rotary = structure.ExternalAxis.Rotary.Variants.FirstOrDefault()?.Key ?? ""
        };

    private StationSelection WithAxisFrom(IQueryCollection query, ConfiguratorStructure structure)
    {
        var axis = structure.ExternalAxis;
        var track = axis.Track;
        var defaults = track.Defaults;
        // Only a track carries these answers — a rotary's section reads in and makes nothing of them.
        var axisKey = ParseOption(query[AxisKey], structure.Step(AxisKey), Axis);
        // A section missing or non-numeric in the query takes its default count; NumberStyles.None
        // refuses signs, so "-1" also falls back.
        var counts = new TrackCounts(track.Sections.Select(section => new KeyValuePair<string, int>(
            section.Key,
            int.TryParse(query[section.Key], NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : defaults.Of(section.Key))));
        long? reset = null;
        // Counts that do not fit the track are replaced wholesale by the defaults, never trimmed
        // section by section.
        if (!track.Fits(counts))
        {
            // A track kept but overrun still announces itself: the checkout must not sell rail nothing carries.
            if (string.Equals(axisKey, "track", StringComparison.OrdinalIgnoreCase)) reset = track.LengthOf(counts);
            counts = defaults;
        }

        // An unknown rotary variant keeps the current Rotary, which is the first declared variant
        // or "" when none is declared.
        var rotary = axis.Rotary.Variant(query[RotaryKey])?.Key ?? Rotary;
        return this with { Axis = axisKey, Track = counts, TrackResetFromM = reset, Rotary = rotary };
    }

    private void AddAxisParts(List<KeyValuePair<string, string>> parts)
    {
        foreach (var entry in Track.Entries) parts.Add(new(entry.Key, entry.Value.ToString(CultureInfo.InvariantCulture)));
        if (Rotary.Length > 0) parts.Add(new(RotaryKey, Rotary));
        if (Axis.Length > 0) parts.Add(new(AxisKey, Axis));
    }

    // ---- The mig pair ------------------------------------------------------------
    /// <summary>
    /// Set while the pair is on because a frame eight refused it there — so the operator finds what they asked
    /// for where it comes back (a desk machine), reads the mark where it did not (a frame they never chose), and
    /// the frame answer is never retyped. It names the frame the mark is about, so leaving frame eight for frame
    /// twelve reads as leaving the mark too; and the higher resolver need not be on the answer list, since a mark
    /// never adds one.
    /// </summary>
    public int? MigPulseForcedAtFrame { get; init; }

    /// <summary>Lands on <paramref name="frame"/> through the one rule every mig write goes through.</summary>
    public StationSelection WithMigFrame(int frame, ConfiguratorStructure structure) =>
        (this with { MigFrame = frame }).WithOfferedMigPair(structure, remember: false);

    /// <summary>
    /// Where the machine is the mig machine: a frame that refuses the pulse option gets it — a cobot arm cannot
    /// be separate, and a desk machine SMA/SA sits next to. Makes everything offered, only. It remembers each
    /// time it acts, so a customer who put the refusal back while one offer was standing gets the mark they
    /// asked for.
    /// </summary>
    private StationSelection WithOfferedMigPair(ConfiguratorStructure structure, bool remember = true)
    {
        var mig = structure.Resolvers.Mig;
        // Only an offer with pulse off, no aluminium and a non-empty model list is reconsidered;
        // anything the customer already turned on is left as it stands.
        if (mig.Models.Count == 0 || Pulse || Aluminium) return this;
        // If the frame offers the pair without pulse, the answer is already offered and nothing
        // changes.
        if (mig.Offers(MigFrame, MigResolver.Letter(Aluminium, false))) return this;
        // If the frame refuses the pulse option too, switching pulse on would not help, so the
        // answer is left for the screens to report.
        if (!mig.Offers(MigFrame, MigResolver.Letter(Aluminium, true))) return this;
        var migMachine = string.Equals(
            structure.Step(MachineKey)?.Option(Machine)?.Resolver, "mig", StringComparison.OrdinalIgnoreCase);
        // The mark names the frame it was set on, and only where the machine is the mig machine.
        return this with { Pulse = true, MigPulseForcedAtFrame = remember && migMachine ? MigFrame : null };
    }
}
