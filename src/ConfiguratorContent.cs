using YamlDotNet.Serialization;

namespace PribeVio.Configurator;

/// <summary>
/// configurator.{lang}.yaml — the page copy, one file per language.
/// Once a session's language is chosen the machine runs in it end to end —
/// every question, answer and label.
/// </summary>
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
