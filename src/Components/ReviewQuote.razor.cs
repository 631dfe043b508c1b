/*
 * Renders the review step of the configurator as a Blazor render tree, from a StationQuote and,
 * optionally, a VisionQuote. It shows a heading, an optional track over-cap notice and one block
 * per quote line. A line block can hold its price, identity text, track parts, the torch
 * keep/remove toggle and, for the camera line, the vision equipment and licence rows. Below the
 * lines come the total, a status note, price-gap and currency-gap explanations, an optional
 * recurring add-on with a removal link, the not-included list and a slot for the caller's enquiry
 * fragment. The torch and add-on links rebuild the inherited Selection with the Step kept on
 * Review, then either navigate through Href or call Choose.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace PribeVio.Configurator.Components;

/// <summary>
/// Selection, Href, Choose and Interactive are not declared in this class, so they come from
/// StepComponentBase.
/// </summary>
public class ReviewQuote : StepComponentBase
{
    /// <summary>
    /// Builds the whole review markup in one pass. Each builder call's sequence number is a fixed
    /// position that Blazor uses to diff renders, so numbers must stay unique and in source order
    /// when elements are added or moved. Every OpenElement/OpenComponent needs its matching Close
    /// call in the same branch, or later siblings end up nested in the wrong parent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.OpenElement(1, "div");
        __builder.AddAttribute(2, "class", "py-4");
        __builder.OpenElement(3, "h3");
        __builder.AddAttribute(4, "class", "text-base font-bold");
        __builder.AddContent(5, Copy.Review.QuoteTitle);
        __builder.CloseElement();
        __builder.AddMarkupContent(6, "\n            ");
        __builder.OpenElement(7, "p");
        __builder.AddAttribute(8, "class", "text-xs text-rw-text-muted");
        __builder.AddContent(9, Copy.Review.QuoteSubtitle);
        __builder.CloseElement();
        __builder.CloseElement();
        // The notice appears only when the quote carries a TrackReset and the copy supplies a
        // non-empty OverCapNotice; either one missing skips the block.
        TrackReset? trackReset = Quote.TrackReset;
        if (trackReset != null)
        {
            string text = Copy.ExternalAxis.OverCapNotice;
            if (text != null && text.Length > 0)
            {
                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "data-track-over-cap", "1");
                __builder.AddAttribute(12, "class", "mb-3 border-l-2 border-l-rw-accent/60 pl-3 py-2 text-sm text-rw-text-secondary");
                __builder.AddMarkupContent(13, "<span aria-hidden=\"true\">&#9888;</span>\n                ");
                // The copy text is a format string with {0}=RequestedM, {1}=MaxM and {2}=ResetM.
                // For example, "asked {0}, max {1}, set to {2}" with values 12, 10 and 10 gives
                // "asked 12, max 10, set to 10". Invariant culture means a fractional value prints
                // with a dot whatever Language is.
                __builder.AddContent(14, string.Format(System.Globalization.CultureInfo.InvariantCulture, text, trackReset.RequestedM, trackReset.MaxM, trackReset.ResetM));
                __builder.CloseElement();
            }
        }
        __builder.OpenElement(15, "div");
        foreach (StationLine line in Quote.Lines)
        {
            // True only when a VisionQuote was passed and this is the line whose StepKey is
            // "camera". Its price is then replaced by the vision equipment total, and the
            // equipment and licence rows are appended after the line.
            bool visionCamera = Vision != null && line.StepKey == "camera";
            // A track line with a non-default price state and a positive amount is forced to
            // Priced, with ShowFrom set. A zero amount or a default state leaves the line's own
            // state and no ShowFrom.
            bool trackFrom = line.Track != null && line.PriceState != default && line.Amount > 0m;
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "py-1.5");
            // Only the torch line gets id "torch"; a null attribute value makes Blazor omit the
            // attribute entirely.
            __builder.AddAttribute(18, "id", line.IsTorch ? "torch" : null);
            if (!string.IsNullOrWhiteSpace(line.Kind))
            {
                __builder.OpenElement(19, "div");
                __builder.AddAttribute(20, "data-review-role", line.StepKey);
                __builder.AddAttribute(21, "class", "text-xs uppercase tracking-[0.09em] text-rw-text-muted");
                __builder.AddContent(22, line.Kind);
                __builder.CloseElement();
            }
            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "data-review-line", line.StepKey);
            __builder.AddAttribute(25, "class", "flex justify-between items-baseline gap-4 text-sm");
            __builder.OpenElement(26, "span");
            // A torch line the user removed (IsTorch but not kept) is struck through and muted,
            // yet it still renders together with its price tag.
            __builder.AddAttribute(27, "class", "text-rw-text-secondary min-w-0 " + ((line.IsTorch && !line.IsTorchKept) ? "line-through text-rw-text-muted" : ""));
            string freeTextValue = line.FreeTextValue;
            // Non-empty FreeTextValue takes precedence over Title; null or "" falls back to Title.
            __builder.AddContent(28, (freeTextValue != null && freeTextValue.Length > 0) ? freeTextValue : line.Title);
            if (line.IsTorchKept)
            {
                // The kept-torch marker appears only if the copy defines one; an empty marker
                // renders nothing rather than an empty badge.
                string marker = Copy.Torch.Marker;
                if (marker != null && marker.Length > 0)
                {
                    __builder.OpenElement(29, "span");
                    __builder.AddAttribute(30, "data-review-torch-marker", "1");
                    __builder.AddAttribute(31, "class", "ml-1.5 px-1.5 py-0.5 rounded border border-rw-border text-rw-text-muted text-xs whitespace-nowrap");
                    __builder.AddContent(32, marker);
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\n                    ");
            __builder.OpenComponent<PriceTag>(34);
            __builder.AddComponentParameter(35, "Copy", Copy);
            // State and ShowFrom both follow trackFrom, so a track line is shown as a priced
            // "from" figure even when its own PriceState says otherwise.
            __builder.AddComponentParameter(36, "State", trackFrom ? LinePrice.Priced : line.PriceState);
            __builder.AddComponentParameter(37, "ShowFrom", trackFrom);
            // The null-forgiving operator holds because visionCamera is only true when Vision is
            // non-null.
            __builder.AddComponentParameter(38, "Amount", visionCamera ? Vision!.EquipmentTotal : line.Amount);
            __builder.AddComponentParameter(39, "Currency", Quote.Currency);
            __builder.AddComponentParameter(40, "Language", Language);
            __builder.AddComponentParameter(41, "ShowNet", false);
            __builder.AddComponentParameter(42, "Class", "font-mono shrink-0");
            __builder.CloseComponent();
            __builder.CloseElement();
            // The identity row joins each identity's Display with " · ", then appends the torch
            // angle identity when the torch detail has a non-empty one. For example, ["A", "B"]
            // plus angle "45" gives "A · B · 45". No row is emitted when the list ends up empty.
            List<string> list = line.Identity.Select(s => s.Display).ToList();
            TorchLineDetail? torchDetail = line.TorchDetail;
            if (torchDetail != null)
            {
                string angleIdentity = torchDetail.AngleIdentity;
                if (angleIdentity != null && angleIdentity.Length > 0)
                {
                    list.Add(angleIdentity);
                }
            }
            if (list.Count > 0)
            {
                __builder.OpenElement(43, "div");
                __builder.AddAttribute(44, "data-review-identity", line.StepKey);
                __builder.AddAttribute(45, "class", "text-xs font-mono text-rw-text-muted");
                __builder.AddContent(46, string.Join(" · ", list));
                __builder.CloseElement();
            }
            // Track lines add a composition row, then one row per part with a positive Count;
            // parts with Count 0 are filtered out.
            TrackQuote track = line.Track;
            if (track != null)
            {
                __builder.OpenElement(47, "div");
                __builder.AddAttribute(48, "data-review-identity", line.StepKey);
                __builder.AddAttribute(49, "class", "text-xs font-mono text-rw-text-muted");
                __builder.AddContent(50, track.Composition);
                __builder.CloseElement();
                foreach (TrackPart part in track.Parts.Where(p => p.Count > 0))
                {
                    __builder.OpenElement(51, "div");
                    __builder.AddAttribute(52, "data-review-track-part", part.Key);
                    __builder.AddAttribute(53, "class", "flex justify-between gap-4 py-0.5 pl-4 text-xs text-rw-text-muted");
                    __builder.OpenElement(54, "span");
                    __builder.AddAttribute(55, "class", "min-w-0");
                    // The "carriage" part shows its label alone, and other parts show label and
                    // count, e.g. "Rail × 3".
                    __builder.AddContent(56, (part.Key == "carriage") ? part.Label : $"{part.Label} × {part.Count}");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(57, "\n                                ");
                    __builder.OpenComponent<PriceTag>(58);
                    __builder.AddComponentParameter(59, "Copy", Copy);
                    __builder.AddComponentParameter(60, "State", part.State);
                    __builder.AddComponentParameter(61, "Amount", part.Amount);
                    __builder.AddComponentParameter(62, "Currency", Quote.Currency);
                    __builder.AddComponentParameter(63, "Language", Language);
                    __builder.AddComponentParameter(64, "ShowNet", false);
                    __builder.AddComponentParameter(65, "Class", "font-mono shrink-0");
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
            }
            // torchDetail here is the same value read above for the identity row, so the toggle
            // and the identity agree on variant and angle.
            if (line.IsTorch)
            {
                bool kept = line.IsTorchKept;
                // The note and link text flip with the kept state: a kept torch shows the auto
                // note and a Remove link, and a removed one shows the removed note and a Restore
                // link.
                string note = (kept ? Copy.Torch.AutoNote : Copy.Torch.RemovedNote);
                string toggle = (kept ? Copy.Torch.Remove : Copy.Torch.Restore);
                // The torch target keeps the current selection, pins the torch variant and angle
                // from the detail when present, and forces Step to Review. That keeps the user on
                // this page after toggling. Without a detail, only Step is overridden.
                StationSelection torchSelection = ((torchDetail != null) ? (Selection with
                {
                    TorchVariant = torchDetail.VariantKey,
                    TorchAngle = torchDetail.Angle,
                    Step = ConfiguratorStep.Review
                }) : (Selection with
                {
                    Step = ConfiguratorStep.Review
                }));
                if (note != null && note.Length > 0)
                {
                    __builder.OpenElement(66, "p");
                    __builder.AddAttribute(67, "data-review-torch-note", kept ? "auto" : "removed");
                    __builder.AddAttribute(68, "class", "text-xs text-rw-text-muted leading-relaxed mt-1 max-w-[70ch]");
                    __builder.AddContent(69, note);
                    __builder.CloseElement();
                }
                if (toggle != null && toggle.Length > 0)
                {
                    __builder.OpenElement(70, "a");
                    __builder.AddAttribute(71, "data-review-torch-toggle", kept ? "remove" : "restore");
                    // Torch = !kept turns a kept torch off and a removed one back on; href carries
                    // the same selection so the link also works without interactivity.
                    __builder.AddAttribute(72, "href", Href(torchSelection with
                    {
                        Torch = !kept
                    }));
                    // torchSelection and kept are loop-local, so each line's callback captures its
                    // own values instead of the last line's.
                    __builder.AddAttribute(73, "onclick", EventCallback.Factory.Create(this, () => Choose(torchSelection with
                    {
                        Torch = !kept
                    })));
                    // When Interactive is true the browser's navigation is suppressed and Choose
                    // applies the selection in place; otherwise the href navigation goes ahead.
                    __builder.AddEventPreventDefaultAttribute(74, "onclick", Interactive);
                    __builder.AddAttribute(75, "class", "inline-block mt-2 text-xs text-rw-text-muted hover:text-rw-text underline decoration-dotted");
                    __builder.AddContent(76, toggle);
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            // Only the vision camera line gets the equipment and licence rows below; every other
            // line ends here.
            if (!visionCamera)
            {
                continue;
            }
            foreach (VisionLine equipmentLine in Vision!.EquipmentLines)
            {
                __builder.OpenElement(77, "div");
                __builder.AddAttribute(78, "data-review-vision-line", equipmentLine.Key);
                __builder.AddAttribute(79, "class", "flex justify-between gap-4 py-0.5 pl-4 text-xs text-rw-text-muted");
                __builder.OpenElement(80, "span");
                __builder.AddAttribute(81, "class", "min-w-0");
                __builder.AddContent(82, equipmentLine.Label);
                __builder.CloseElement();
                __builder.AddMarkupContent(83, "\n                            ");
                __builder.OpenElement(84, "span");
                __builder.AddAttribute(85, "class", "font-mono shrink-0");
                // Equipment rows are formatted directly with Money.Format rather than PriceTag, so
                // they carry no price-state or net handling and always show the amount.
                __builder.AddContent(86, Money.Format(equipmentLine.Amount, Quote.Currency, Language));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The licence row is optional; when present it is always shown as Priced, with its
            // amount converted to decimal? to fit PriceTag's Amount parameter.
            VisionLine license = Vision!.License;
            if (license != null)
            {
                __builder.OpenElement(87, "div");
                __builder.AddAttribute(88, "data-review-line", "license");
                __builder.AddAttribute(89, "class", "flex justify-between gap-4 py-1.5 text-sm");
                __builder.OpenElement(90, "span");
                __builder.AddAttribute(91, "class", "text-rw-text-secondary min-w-0");
                __builder.AddContent(92, license.Label);
                __builder.CloseElement();
                __builder.AddMarkupContent(93, "\n                            ");
                __builder.OpenComponent<PriceTag>(94);
                __builder.AddComponentParameter(95, "Copy", Copy);
                __builder.AddComponentParameter(96, "State", LinePrice.Priced);
                __builder.AddComponentParameter(97, "Amount", (decimal?)license.Amount);
                __builder.AddComponentParameter(98, "Currency", Quote.Currency);
                __builder.AddComponentParameter(99, "Language", Language);
                __builder.AddComponentParameter(100, "ShowNet", false);
                __builder.AddComponentParameter(101, "Class", "font-mono shrink-0");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }
        __builder.OpenElement(102, "div");
        __builder.AddAttribute(103, "class", "mt-3 pt-3.5 border-t border-rw-border flex justify-between items-baseline gap-4");
        __builder.OpenElement(104, "span");
        __builder.AddAttribute(105, "class", "text-sm text-rw-text-secondary");
        __builder.AddContent(106, Copy.Review.TotalLabel);
        __builder.CloseElement();
        __builder.AddMarkupContent(107, "\n                ");
        __builder.OpenElement(108, "span");
        __builder.AddAttribute(109, "class", "text-right min-w-0");
        // StationTotal receives the whole quote and works out the total display itself; this
        // component only supplies copy, language and styling classes.
        __builder.OpenComponent<StationTotal>(110);
        __builder.AddComponentParameter(111, "Quote", Quote);
        __builder.AddComponentParameter(112, "Copy", Copy);
        __builder.AddComponentParameter(113, "Language", Language);
        __builder.AddComponentParameter(114, "Class", "font-mono text-2xl font-semibold text-rw-accent text-right");
        __builder.AddComponentParameter(115, "MutedClass", "text-rw-text-muted text-[0.58em] font-normal");
        __builder.AddComponentParameter(116, "OneTimeClass", "text-rw-text-muted text-[0.58em] font-normal font-sans whitespace-nowrap");
        __builder.AddComponentParameter(117, "QuotedClass", "font-mono text-base text-rw-text-secondary text-right");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        // Status note choice: a fully priced quote gets CompleteNote. An unpriced quote gets
        // GapNote only when there is no price gap and at least something is priced. With a price
        // gap or nothing priced, no note appears here.
        if (!Quote.HasUnpriced)
        {
            __builder.OpenElement(118, "p");
            __builder.AddAttribute(119, "class", "text-xs text-rw-text-muted mt-2.5 leading-relaxed");
            __builder.AddContent(120, Copy.Review.CompleteNote);
            __builder.CloseElement();
        }
        else if (!Quote.HasPriceGap && !Quote.NothingIsPriced)
        {
            __builder.OpenElement(121, "p");
            __builder.AddAttribute(122, "class", "text-xs text-rw-text-muted mt-2.5 leading-relaxed");
            __builder.AddContent(123, Copy.Review.GapNote);
            __builder.CloseElement();
        }
        // Each price-gap line shows its title and an explanation keyed on its product role. A line
        // without a Product passes a null role.
        if (Quote.HasPriceGap)
        {
            __builder.OpenElement(124, "div");
            __builder.AddAttribute(125, "class", "mt-3 border-l-2 border-l-rw-accent/60 pl-3 py-2");
            __builder.OpenElement(126, "h4");
            __builder.AddAttribute(127, "class", "text-xs uppercase tracking-[0.09em] text-rw-text-muted mb-1.5");
            __builder.AddContent(128, Copy.Labels.AwaitingPrice);
            __builder.CloseElement();
            foreach (StationLine priceGap in Quote.PriceGaps)
            {
                __builder.OpenElement(129, "div");
                __builder.AddAttribute(130, "class", "mb-2 last:mb-0");
                __builder.OpenElement(131, "div");
                __builder.AddAttribute(132, "class", "text-xs text-rw-text font-mono");
                __builder.AddContent(133, priceGap.Title);
                __builder.CloseElement();
                __builder.AddMarkupContent(134, "\n                            ");
                __builder.OpenElement(135, "p");
                __builder.AddAttribute(136, "class", "text-xs text-rw-text-secondary leading-relaxed");
                __builder.AddContent(137, Copy.Labels.AwaitingPriceExplanationFor(priceGap.Product?.Role));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // Currency gaps list lines that have prices but not in the active currency, each with
        // RoleAndName and an explanation.
        if (Quote.CurrencyGaps.Any())
        {
            __builder.OpenElement(138, "div");
            __builder.AddAttribute(139, "class", "mt-3 border-l-2 border-l-rw-border pl-3 py-2");
            __builder.OpenElement(140, "h4");
            __builder.AddAttribute(141, "class", "text-xs uppercase tracking-[0.09em] text-rw-text-muted mb-1.5");
            __builder.AddContent(142, Copy.Labels.NotInThisCurrency);
            __builder.CloseElement();
            foreach (StationLine currencyGap in Quote.CurrencyGaps)
            {
                __builder.OpenElement(143, "div");
                __builder.AddAttribute(144, "class", "mb-2 last:mb-0");
                __builder.OpenElement(145, "div");
                __builder.AddAttribute(146, "class", "text-xs text-rw-text font-mono");
                __builder.AddContent(147, currencyGap.RoleAndName);
                __builder.CloseElement();
                __builder.AddMarkupContent(148, "\n                            ");
                __builder.OpenElement(149, "p");
                __builder.AddAttribute(150, "class", "text-xs text-rw-text-secondary leading-relaxed");
                // Explanation precedence: first the torch note when TorchCurrencyNoteApplies and
                // the copy is non-empty, then the external-axis note for the language's currency,
                // then the generic text listing the currencies the line is priced in.
                string? torchNote = TorchCurrencyNoteApplies(currencyGap) ? Copy.Torch.OtherCurrencyNote : null;
                string? explanation = (torchNote != null && torchNote.Length > 0)
                    ? torchNote
                    : (ExternalAxisText.OtherCurrencyNote(currencyGap, Structure.CurrencyFor(Language), Copy.ExternalAxis)
                        ?? Copy.Labels.NotInThisCurrencyExplanationFor(currencyGap.PricedInCurrencies));
                __builder.AddContent(151, explanation);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // The add-on block appears only when the quote has a recurring offer.
        RecurringOffer recurring = Quote.Recurring;
        if (recurring != null)
        {
            __builder.OpenElement(152, "div");
            __builder.AddAttribute(153, "data-review-recurring", "1");
            __builder.AddAttribute(154, "class", "mt-5 border-l-2 border-l-rw-teal/60 pl-3 py-2");
            __builder.OpenElement(155, "h4");
            __builder.AddAttribute(156, "class", "text-xs uppercase tracking-[0.09em] text-rw-teal mb-1.5");
            __builder.AddContent(157, Copy.Addon.BlockTitle);
            __builder.CloseElement();
            __builder.AddMarkupContent(158, "\n                    ");
            __builder.OpenElement(159, "div");
            __builder.AddAttribute(160, "class", "flex justify-between gap-3 items-baseline");
            __builder.OpenElement(161, "span");
            __builder.AddAttribute(162, "class", "text-sm text-rw-text-secondary min-w-0");
            __builder.AddContent(163, Copy.Addon.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(164, "\n                        ");
            __builder.OpenElement(165, "span");
            __builder.AddAttribute(166, "class", "text-sm text-right shrink-0");
            // The same offer is rendered twice: first with Terms false for the figure beside the
            // name, then with Figure false for the terms underneath.
            __builder.OpenComponent<RecurringTag>(167);
            __builder.AddComponentParameter(168, "Recurring", recurring);
            __builder.AddComponentParameter(169, "Copy", Copy);
            __builder.AddComponentParameter(170, "Language", Language);
            __builder.AddComponentParameter(171, "Terms", false);
            __builder.AddComponentParameter(172, "Class", "inline-flex flex-wrap justify-end items-baseline");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(173, "\n                    ");
            __builder.OpenComponent<RecurringTag>(174);
            __builder.AddComponentParameter(175, "Recurring", recurring);
            __builder.AddComponentParameter(176, "Copy", Copy);
            __builder.AddComponentParameter(177, "Language", Language);
            __builder.AddComponentParameter(178, "Figure", false);
            __builder.AddComponentParameter(179, "Class", "block mt-1");
            __builder.AddComponentParameter(180, "TermsClass", "grid gap-y-0.5 text-rw-text-muted text-[0.72em] leading-relaxed");
            __builder.CloseComponent();
            __builder.AddMarkupContent(181, "\n                    ");
            __builder.OpenElement(182, "a");
            __builder.AddAttribute(183, "data-review-addon-remove", "1");
            // Removing the add-on sets License to "perpetual" and keeps Step on Review, both in
            // the href and in the click handler, so the two paths lead to the same selection.
            __builder.AddAttribute(184, "href", Href(Selection with
            {
                License = "perpetual",
                Step = ConfiguratorStep.Review
            }));
            __builder.AddAttribute(185, "onclick", EventCallback.Factory.Create(this, () => Choose(Selection with
            {
                License = "perpetual",
                Step = ConfiguratorStep.Review
            })));
            __builder.AddEventPreventDefaultAttribute(186, "onclick", Interactive);
            __builder.AddAttribute(187, "class", "inline-block mt-2 text-xs text-rw-text-muted hover:text-rw-text underline decoration-dotted");
            __builder.AddContent(188, Copy.Addon.Remove);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.OpenElement(189, "div");
        __builder.AddAttribute(190, "class", "mt-6");
        __builder.OpenElement(191, "h4");
        __builder.AddAttribute(192, "class", "text-xs uppercase tracking-[0.09em] text-rw-red mb-2");
        __builder.AddContent(193, Copy.Review.NotIncluded.Title);
        __builder.CloseElement();
        __builder.AddMarkupContent(194, "\n                ");
        __builder.OpenElement(195, "ul");
        __builder.AddAttribute(196, "class", "grid gap-1");
        // A default TorchBullet means no torch bullet at all; any other value picks one of four
        // copy strings.
        if (Quote.TorchBullet != default)
        {
            string bullet;
            switch (Quote.TorchBullet)
            {
                case TorchBullet.Tig:
                    bullet = Copy.Review.NotIncluded.TorchTig;
                    break;
                case TorchBullet.Plain:
                    bullet = Copy.Review.NotIncluded.TorchPlain;
                    break;
                default:
                    // Every value other than Tig and Plain lands here, so Own gets TorchOwn and
                    // anything else is treated as not offered.
                    bullet = ((Quote.TorchBullet == TorchBullet.Own) ? Copy.Review.NotIncluded.TorchOwn : Copy.Review.NotIncluded.TorchNotOffered);
                    break;
            }
            if (bullet != null && bullet.Length > 0)
            {
                __builder.OpenElement(197, "li");
                // The data attribute follows the same mapping as the switch, with every value
                // except Tig, Plain and Own marked "not-offered".
                __builder.AddAttribute(198, "data-not-included-torch", (Quote.TorchBullet == TorchBullet.Tig) ? "tig" : ((Quote.TorchBullet == TorchBullet.Plain) ? "plain" : ((Quote.TorchBullet == TorchBullet.Own) ? "own" : "not-offered")));
                __builder.AddAttribute(199, "class", "text-xs text-rw-text-secondary leading-relaxed pl-4 relative");
                __builder.AddMarkupContent(200, "<span class=\"absolute left-0 text-rw-text-muted\" aria-hidden=\"true\">&ndash;</span>\n                                ");
                // The bullet goes through CopyMarkup.ToHtml and is cast to MarkupString. Blazor
                // therefore inserts the returned HTML as markup rather than escaping it as text;
                // the same applies to each item below.
                __builder.AddContent(201, (MarkupString)CopyMarkup.ToHtml(bullet));
                __builder.CloseElement();
            }
        }
        // The fixed not-included items always follow the optional torch bullet, in copy order.
        foreach (string item in Copy.Review.NotIncluded.Items)
        {
            __builder.OpenElement(202, "li");
            __builder.AddAttribute(203, "class", "text-xs text-rw-text-secondary leading-relaxed pl-4 relative");
            __builder.AddMarkupContent(204, "<span class=\"absolute left-0 text-rw-text-muted\" aria-hidden=\"true\">&ndash;</span>\n                            ");
            __builder.AddContent(205, (MarkupString)CopyMarkup.ToHtml(item));
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(206, "\n\n        ");
        __builder.OpenElement(207, "div");
        __builder.AddAttribute(208, "class", "pt-5 pb-5 grid gap-2 lg:shrink-0");
        // The enquiry slot is invoked with the current quote. When Enquiry is null the wrapping
        // div is still rendered, but empty.
        __builder.AddContent(209, Enquiry?.Invoke(Quote));
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Required by the caller; the null! default means rendering before it is set fails on the
    /// first Quote access.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public StationQuote Quote { get; set; } = null!;

    /// <summary>
    /// Optional; when null the camera line shows its own amount and no equipment or licence rows.
    /// </summary>
    [Parameter]
    public VisionQuote? Vision { get; set; }

    /// <summary>
    /// Caller-supplied content for the enquiry area; it receives the quote so it can build its own
    /// form or link.
    /// </summary>
    [Parameter]
    public RenderFragment<StationQuote>? Enquiry { get; set; }

    /// <summary>
    /// True only for a torch line that is priced in PLN (compared case-insensitively) while none of
    /// its priced currencies is offered by the currency for the current Language. For example,
    /// ["PLN"] with only EUR offered gives true. ["PLN", "EUR"] with EUR offered gives false, and
    /// so does any non-torch line.
    /// </summary>
    private bool TorchCurrencyNoteApplies(StationLine line)
    {
        if (line.IsTorch && line.PricedInCurrencies.Contains("PLN", StringComparer.OrdinalIgnoreCase))
        {
            // Offers is passed as the predicate, so its own string comparison decides the match,
            // not the case-insensitive comparer used for PLN.
            return !line.PricedInCurrencies.Any(Structure.CurrencyFor(Language).Offers);
        }
        return false;
    }

    /// <summary>
    /// Default instance keeps copy lookups non-null before the caller sets it, though it is marked
    /// required.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public ConfiguratorContent Copy { get; set; } = new ConfiguratorContent();

    /// <summary>
    /// Used only to map Language to its currency for the currency-gap explanations and the torch
    /// currency check.
    /// </summary>
    [Parameter]
    public ConfiguratorStructure Structure { get; set; } = new ConfiguratorStructure();

    /// <summary>
    /// Passed to price, total and recurring components and to Structure.CurrencyFor; the empty
    /// default maps to whatever CurrencyFor returns for "".
    /// </summary>
    [Parameter]
    [EditorRequired]
    public string Language { get; set; } = "";
}
