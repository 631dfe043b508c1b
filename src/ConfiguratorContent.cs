using YamlDotNet.Serialization;

namespace PribeVio.Configurator;

/// <summary>
/// configurator.{lang}.yaml — the page copy, one file per language.
/// Once a session's language is chosen the machine runs in it end to end —
/// every question, answer and label.
/// </summary>
public sealed class ConfiguratorContent
{
    /// <summary>Step key → that step's copy.</summary>
    public Dictionary<string, StepCopy> Steps { get; set; } = new();
    public LabelsCopy Labels { get; set; } = new();
    public MigCopy Mig { get; set; } = new();
    public TigCopy Tig { get; set; } = new();
    public ReviewCopy Review { get; set; } = new();
    public InstallationCopy Installation { get; set; } = new();
    public TorchCopy Torch { get; set; } = new();
    public ExternalAxisCopy ExternalAxis { get; set; } = new();
    public AddonCopy Addon { get; set; } = new();
    public SafetyCopy Safety { get; set; } = new();
    public StandardSetCopy StandardSet { get; set; } = new();

    /// <summary>Line key → the name an included line (and the integration, the licence) shows.</summary>
    public Dictionary<string, string> Included { get; set; } = new();

    /// <summary>Our own robot-support statement, shown where a vendor's claim was stripped.</summary>
    public string RobotSupport { get; set; } = "";
    public string FineTuning { get; set; } = "";

    /// <summary>Step key → the name an unpriced line of that step goes by in the missing-price note.</summary>
    public Dictionary<string, string> UnknownTerms { get; set; } = new();

    /// <summary>Scope (a product family or a role) → feature key or name → its consequence clause.</summary>
    public Dictionary<string, Dictionary<string, string>> FeatureNotes { get; set; } = new();

    /// <summary>"scope/key" of a clause deliberately kept with no catalogue row → why.</summary>
    public Dictionary<string, string> KnownOrphanNotes { get; set; } = new();

    /// <summary>A step's copy; a fresh, empty one for a step the file does not cover.</summary>
    public StepCopy StepCopyFor(string key) =>
        Steps.TryGetValue(key, out var copy) ? copy : new StepCopy();

    public string UnknownTermName(string stepKey, string title) =>
        UnknownTerms.TryGetValue(stepKey, out var name) ? name : title;

    /// <summary>
    /// The clause for a feature: under the product's family, then under its role; within a scope a
    /// key match before a name match. Empty when none is authored.
    /// </summary>
    public string FeatureNote(string? family, string? role, string name, string key)
    {
        foreach (var scope in new[] { family, role })
        {
            if (scope is { Length: > 0 } && FeatureNotes.TryGetValue(scope, out var notes)
                && (notes.TryGetValue(key, out var note) || notes.TryGetValue(name, out note)))
                return note;
        }
        return "";
    }

    /// <summary>Every "scope/key" clause that no product of that family or role carries as a feature key or name.</summary>
    public IReadOnlyList<string> OrphanNoteKeys(IEnumerable<Catalog.CatalogProduct> products) =>
        FeatureNotes.SelectMany(scope => scope.Value.Keys
                .Where(key => !products.Any(p => (p.Family == scope.Key || p.Role == scope.Key)
                                                 && p.Features.Any(f => f.Key == key || f.Name == key)))
                .Select(key => $"{scope.Key}/{key}"))
            .ToList();

    public IReadOnlyList<string> UndeclaredOrphanNoteKeys(IEnumerable<Catalog.CatalogProduct> products) =>
        OrphanNoteKeys(products).Where(key => !KnownOrphanNotes.ContainsKey(key)).ToList();

    /// <summary>Declared orphans that now match a row.</summary>
    public IReadOnlyList<string> StaleOrphanDeclarations(IEnumerable<Catalog.CatalogProduct> products)
    {
        var orphans = OrphanNoteKeys(products);
        return KnownOrphanNotes.Keys.Where(key => !orphans.Contains(key)).ToList();
    }
}

/// <summary>One step's copy.</summary>
public sealed class StepCopy
{
    public string RailLabel { get; set; } = "";
    public string RailPick { get; set; } = "";
    public string HeadingBefore { get; set; } = "";
    public string HeadingHighlight { get; set; } = "";
    public string Intro { get; set; } = "";
    public string NextLabel { get; set; } = "";
    public Dictionary<string, OptionCopy> Options { get; set; } = new();
    public string YourCobot { get; set; } = "";
    public string OwnRobotNote { get; set; } = "";
    public string RailPickNone { get; set; } = "";
    public string RailPickRotary { get; set; } = "";
    public string RailPickTrack { get; set; } = "";
    public string RailPickTrackEmpty { get; set; } = "";
    public TorchChooserCopy TorchChooser { get; set; } = new();
    public Dictionary<string, AxisCopy> Axes { get; set; } = new();

    /// <summary>
    /// An unknown option key yields a fresh, all-empty copy rather than null, so a page renders
    /// blank text instead of throwing when the YAML lacks the option.
    /// </summary>
    public OptionCopy OptionCopyFor(string key) =>
        Options.TryGetValue(key, out var copy) ? copy : new OptionCopy();

    /// <summary>
    /// An axis with no copy labels as an empty string, while its value label below comes back null,
    /// so callers can tell a missing value apart from an empty one.
    /// </summary>
    public string AxisLabel(string axis) => Axes.TryGetValue(axis, out var copy) ? copy.Label : "";

    /// <summary>
    /// Null when either the axis or its value is absent; both lookups must hit before a label is
    /// returned.
    /// </summary>
    public string? AxisValueLabel(string axis, string value) =>
        Axes.TryGetValue(axis, out var copy) && copy.Values.TryGetValue(value, out var label) ? label : null;
}

public sealed class AxisCopy
{
    public string Label { get; set; } = "";
    public Dictionary<string, string> Values { get; set; } = new();
}

public sealed class OptionCopy
{
    public string Name { get; set; } = "";
    public string Sub { get; set; } = "";
    public string Lead { get; set; } = "";
    public string FreeTextLabel { get; set; } = "";
    public string FreeTextPlaceholder { get; set; } = "";
    public string FreeTextNote { get; set; } = "";
    public string FreeTextSubmit { get; set; } = "";
    public string SubNoPrice { get; set; } = "";

    /// <summary>Second subtitle line.</summary>
    [YamlMember(Alias = "sub_2")]
    public string Sub2 { get; set; } = "";

    public string FreeTextRequiredNote { get; set; } = "";

    public string IntegrationLabel { get; set; } = "";
    public List<string> IntegrationAnswers { get; set; } = new();
    public string IntegrationNote { get; set; } = "";

    /// <summary>
    /// A negative or past-the-end index returns an empty string, so a YAML list shorter than the
    /// answers the code expects degrades to blank text.
    /// </summary>
    public string IntegrationAnswer(int index) =>
        index >= 0 && index < IntegrationAnswers.Count ? IntegrationAnswers[index] : "";
}

public sealed class MigCopy
{
    public QuestionCopy Material { get; set; } = new();
    public QuestionCopy Frame { get; set; } = new();
    public Dictionary<string, string> Frames { get; set; } = new();
    // Brand-free pictorial letters — configurator.{lang}.yaml mig.letters.
    public Dictionary<string, string> Letters { get; set; } = new();

    /// <summary>configurator.{lang}.yaml mig.no_pulse_at_frame.</summary>
    public string NoPulseAtFrame { get; set; } = "";

    /// <summary>configurator.{lang}.yaml mig.pulse_adjusted_notice.</summary>
    public string PulseAdjustedNotice { get; set; } = "";
    public Dictionary<string, string> LetterNotes { get; set; } = new();
    public string DerivationLabel { get; set; } = "";
    public string OverrideHint { get; set; } = "";
    public string MaterialsFacetTitle { get; set; } = "";
    public List<string> MaterialChips { get; set; } = new();
    public string CurrentFacetTitle { get; set; } = "";
    public string VersionsTitle { get; set; } = "";

    /// <summary>
    /// Frame keys are stored as strings in YAML, so the integer is turned into text before lookup;
    /// frame 3 looks up the key "3".
    /// </summary>
    public string FrameConsequence(int frame) =>
        Frames.TryGetValue(frame.ToString(), out var text) ? text : "";

    public string LetterMeaning(string letter) =>
        Letters.TryGetValue(letter, out var meaning) ? meaning : "";

    public string LetterNote(string letter) =>
        LetterNotes.TryGetValue(letter, out var note) ? note : "";

    /// <summary>
    /// Out-of-range indexes return an empty string rather than throwing.
    /// </summary>
    public string MaterialChip(int index) =>
        index >= 0 && index < MaterialChips.Count ? MaterialChips[index] : "";
}

public sealed class TigCopy
{
    public QuestionCopy Frame { get; set; } = new();
    public Dictionary<string, string> Frames { get; set; } = new();

    /// <summary>
    /// Same string-keyed lookup as the MIG frames: frame 2 reads the key "2", and a missing key
    /// gives an empty string.
    /// </summary>
    public string FrameConsequence(int frame) =>
        Frames.TryGetValue(frame.ToString(), out var text) ? text : "";
}

public sealed class QuestionCopy
{
    public string Label { get; set; } = "";
    public List<string> Answers { get; set; } = new();
    public string Note { get; set; } = "";

    /// <summary>
    /// Index outside the answer list gives an empty string, never an exception.
    /// </summary>
    public string Answer(int index) =>
        index >= 0 && index < Answers.Count ? Answers[index] : "";
}

public sealed class ReviewCopy
{
    public string QuoteTitle { get; set; } = "";
    public string QuoteSubtitle { get; set; } = "";
    public string TotalLabel { get; set; } = "";
    public string CompleteNote { get; set; } = "";
    public string GapNote { get; set; } = "";
    public NotIncludedCopy NotIncluded { get; set; } = new();
    public CtaCopy Cta { get; set; } = new();
}

public sealed class NotIncludedCopy
{
    public string Title { get; set; } = "";
    public List<string> Items { get; set; } = new();

    /// <summary>
    /// Torch words for the three arcs the machine can report —
    /// configurator.{lang}.yaml review.not_included.torch_*.
    /// </summary>
    public string TorchTig { get; set; } = "";
    /// <summary>
    /// Empty when the YAML leaves the key out, like every other string here.
    /// </summary>
    public string TorchPlain { get; set; } = "";
    public string TorchNotOffered { get; set; } = "";

    /// <summary>
    /// Torch words for a machine brought in with no torch in budget —
    /// configurator.{lang}.yaml review.not_included.torch_own.
    /// </summary>
    public string TorchOwn { get; set; } = "";
}

/// <summary>
/// The torch half of the machine step (MIG) — configurator.{lang}.yaml
/// mig.torch_chooser. Angle labels are templates carrying one <c>{0}</c>
/// (that language's degree sign).
/// </summary>
public sealed class TorchChooserCopy
{
    public string VariantLabel { get; set; } = "";
    public string AngleLabel { get; set; } = "";
    public string AngleApplied { get; set; } = "";
    public string AngleHint { get; set; } = "";
    public string AngleSubmit { get; set; } = "";
}

/// <summary>
/// The TIG/MIG torch shelf — one copy file per language. Status is NOT here:
/// the words follow the active language.
/// </summary>
public sealed class TorchCopy
{
    public string LineTitle { get; set; } = "";
    public string Marker { get; set; } = "";
    public string AutoNote { get; set; } = "";
    public string RemovedNote { get; set; } = "";
    public string Remove { get; set; } = "";
    public string Restore { get; set; } = "";
    public string RemovedSummary { get; set; } = "";
    public string OtherCurrencyNote { get; set; } = "";
    public Dictionary<string, string> Variants { get; set; } = new();

    /// <summary>
    /// The one line every torch pitch in the machine shares — named once so
    /// the card, the step and the review cannot drift apart. Carries one
    /// <c>{0}</c> — that language's degree sign.
    /// </summary>
    public string AngleIdentity { get; set; } = "";

    /// <summary>
    /// A key present but mapped to an empty string is treated the same as an absent key.
    /// </summary>
    public string VariantName(string key) =>
        Variants.TryGetValue(key, out var name) && name is { Length: > 0 } ? name : "";

    /// <summary>
    /// The invariant culture keeps the degree number free of locale digit grouping; a template
    /// without {0} simply comes back unchanged, and an empty template gives an empty string without
    /// formatting.
    /// </summary>
    public static string WithDegrees(string template, int degrees) =>
        string.IsNullOrEmpty(template) ? ""
            : string.Format(System.Globalization.CultureInfo.InvariantCulture, template, degrees);
}

/// <summary>The review's call-to-action copy.</summary>
public sealed class CtaCopy
{
    public string PrimaryText { get; set; } = "";
    public string SecondaryText { get; set; } = "";
    public string SecondaryHref { get; set; } = "";
}

/// <summary>
/// configurator.{lang}.yaml enquiry — the copy the enquiry form renders.
/// Every string is configurator.{lang}.yaml-owned: the widget ships no
/// literal copy of its own, so editing the YAML retunes the form without a
/// code change.
/// </summary>
public sealed class EnquiryCopy
{
    public string Title { get; set; } = "";
    public string Intro { get; set; } = "";
    public string EmailLabel { get; set; } = "";
    public string EmailHint { get; set; } = "";
    public string PhoneLabel { get; set; } = "";
    public string PhoneHint { get; set; } = "";
    public string CompanyLabel { get; set; } = "";
    public string HoneypotLabel { get; set; } = "";
    public string ConsentText { get; set; } = "";
    public string ConsentVersion { get; set; } = "";
    public string Submit { get; set; } = "";
    public string Sending { get; set; } = "";
    public string Cancel { get; set; } = "";
    public string OutcomeTitle { get; set; } = "";
    public string OutcomeBody { get; set; } = "";
    public string OutcomeHint { get; set; } = "";
    public string OutcomeClose { get; set; } = "";
    public EnquiryErrorCopy Errors { get; set; } = new();

    /// <summary>The quick-update pass's own copy — configurator.{lang}.yaml enquiry.update.</summary>
    public EnquiryUpdateCopy Update { get; set; } = new();

    /// <summary>
    /// The form can be submitted only when both the consent wording and its
    /// version are present.
    /// </summary>
    public bool IsSubmittable =>
        !string.IsNullOrWhiteSpace(ConsentText) && !string.IsNullOrWhiteSpace(ConsentVersion);
}

/// <summary>
/// configurator.{lang}.yaml enquiry.update — the configurator's quick-update pass copy:
/// the banner, the consent-carried line, the close CTA, and the modal's own
/// strings. Editing the YAML retunes the pass without a code change — the
/// widget ships no literal copy of its own here either.
/// </summary>
public sealed class EnquiryUpdateCopy
{
    public string BannerTitle { get; set; } = "";
    public string BannerBody { get; set; } = "";
    public string Carried { get; set; } = "";
    public string Cta { get; set; } = "";
    public string Title { get; set; } = "";
    public string Intro { get; set; } = "";
    public string Submit { get; set; } = "";
    public string Sending { get; set; } = "";
    public string SessionExpired { get; set; } = "";
}

/// <summary>
/// Per-code copy for the enquiry submit failure codes — never a blanket
/// "failed". <c>Generic</c> doubles as the fallback for an unrecognised
/// error.
/// </summary>
public sealed class EnquiryErrorCopy
{
    public string Email { get; set; } = "";
    public string Consent { get; set; } = "";
    public string Rate { get; set; } = "";
    public string RateEmail { get; set; } = "";
    public string RateDomain { get; set; } = "";
    public string RateIp { get; set; } = "";
    public string Reference { get; set; } = "";
    public string Unavailable { get; set; } = "";
    public string Generic { get; set; } = "";
}

/// <summary>The labels every surface shares — configurator.{lang}.yaml labels.</summary>
public sealed class LabelsCopy
{
    public string From { get; set; } = "";
    public string Net { get; set; } = "";
    public string AwaitingPrice { get; set; } = "";
    public string AwaitingPriceExplanation { get; set; } = "";
    /// <summary>Role → the explanation authored for a product of that role.</summary>
    public Dictionary<string, string> AwaitingPriceExplanationByRole { get; set; } = new();
    public string NotInThisCurrency { get; set; } = "";
    /// <summary>Carries one <c>{0}</c>: the currencies the line is priced in.</summary>
    public string NotInThisCurrencyExplanation { get; set; } = "";
    public string NotSupplied { get; set; } = "";
    public string NoCharge { get; set; } = "";
    public string QuotedPerProject { get; set; } = "";
    public string AskForPriceCta { get; set; } = "";
    public string MissingPrice { get; set; } = "";
    public string OneTimeTotal { get; set; } = "";
    public string WholeConfigurationQuoted { get; set; } = "";
    public string DefaultedLine { get; set; } = "";
    public string Specification { get; set; } = "";
    public string ExplainProperty { get; set; } = "";
    public string UntranslatedShort { get; set; } = "";
    public string LabelsUntranslatedShort { get; set; } = "";
    public string ShareTitle { get; set; } = "";
    public string ShareHint { get; set; } = "";
    public string LeadTime { get; set; } = "";
    /// <summary>Carries one <c>{0}</c>: the days, one figure or a band.</summary>
    public string LeadTimeDays { get; set; } = "";
    /// <summary>Carries one <c>{0}</c>: the camera's tested top.</summary>
    public string VisionTestedTo { get; set; } = "";
    /// <summary>Carries one <c>{0}</c>: the camera's tested floor.</summary>
    public string VisionFloor { get; set; } = "";

    public string AwaitingPriceExplanationFor(string? role) =>
        role is not null && AwaitingPriceExplanationByRole.TryGetValue(role, out var text) ? text : AwaitingPriceExplanation;

    public string NotInThisCurrencyExplanationFor(IEnumerable<string> currencies) =>
        string.Format(System.Globalization.CultureInfo.InvariantCulture, NotInThisCurrencyExplanation, string.Join(", ", currencies));
}

/// <summary>The installation line and its site question — configurator.{lang}.yaml installation.</summary>
public sealed class InstallationCopy
{
    public string LineTitle { get; set; } = "";
    public string Title { get; set; } = "";
    public string Lead { get; set; } = "";
    public string ConditionsTitle { get; set; } = "";
    public List<string> Conditions { get; set; } = new();
    public string ConditionOwnEquipment { get; set; } = "";
    public string QuestionLabel { get; set; } = "";
    /// <summary>In the order of <see cref="StationSelection.SiteAnswers"/>.</summary>
    public List<string> Answers { get; set; } = new();
    public string SurveyNote { get; set; } = "";
    public string QuotedNote { get; set; } = "";

    public string Answer(int index) =>
        index >= 0 && index < Answers.Count ? Answers[index] : "";
}

/// <summary>The recurring addon's words — configurator.{lang}.yaml addon.</summary>
public sealed class AddonCopy
{
    public string BlockTitle { get; set; } = "";
    public string Name { get; set; } = "";
    public string Remove { get; set; } = "";
    /// <summary>Period (<c>month</c>) → the words after a per-period figure.</summary>
    public Dictionary<string, string> Per { get; set; } = new();
    /// <summary>Carries one <c>{0}</c>: the months.</summary>
    public string MinimumTerm { get; set; } = "";
    /// <summary>Carries <c>{0}</c>, the invoiced amount, and <c>{1}</c>, the months it covers.</summary>
    public string Billed { get; set; } = "";
    /// <summary>Carries <c>{0}</c>, the prepaid amount, and <c>{1}</c>, the months it covers.</summary>
    public string Prepaid { get; set; } = "";

    /// <summary>The names of the strings an offer of this shape needs and this language lacks.</summary>
    public IReadOnlyList<string> Missing(string per, int billedMonths, int? coverageMonths)
    {
        var missing = new List<string>();
        if (!Per.TryGetValue(per, out var word) || word.Length == 0) missing.Add($"per.{per}");
        if (Billed.Length == 0) missing.Add("billed");
        if (coverageMonths is not null && Prepaid.Length == 0) missing.Add("prepaid");
        return missing;
    }
}

/// <summary>The safety addendum — configurator.{lang}.yaml safety.</summary>
public sealed class SafetyCopy
{
    public string Title { get; set; } = "";
    public string Intro { get; set; } = "";
    public List<SafetyItem> Items { get; set; } = new();
    public string OwnRobotIntro { get; set; } = "";
    public List<SafetyItem> OwnRobotItems { get; set; } = new();

    public bool HasContent => Title.Length > 0 && Items.Count > 0;

    public string IntroFor(bool ownRobot) => ownRobot ? OwnRobotIntro : Intro;

    public IEnumerable<SafetyItem> ItemsFor(bool ownRobot) => ownRobot ? Items.Concat(OwnRobotItems) : Items;
}

public sealed class SafetyItem
{
    public string Label { get; set; } = "";
    public string Text { get; set; } = "";
}

/// <summary>The standard set's block on the camera step — configurator.{lang}.yaml standard_set.</summary>
public sealed class StandardSetCopy
{
    public string Title { get; set; } = "";
    public string ContentsLabel { get; set; } = "";
    public List<StandardSetItem> Items { get; set; } = new();
}

public sealed class StandardSetItem
{
    public string Title { get; set; } = "";
    public string Note { get; set; } = "";
}
