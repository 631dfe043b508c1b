using Microsoft.Extensions.Logging;
using PribeVio.Configurator.Catalog;

namespace PribeVio.Configurator;

/// <summary>
/// Assembles the station from a selection. Pure of presentation: it builds
/// the data and does not decide where an unpriced line renders.
/// </summary>
public sealed class StationBuilder {

	// The machine step's MIG resolver key: it picks the MIG builder and tells the torch whether the
	// set is a MIG set.
	private const string MigResolverKey = "mig";

	/// <summary>
	/// The track's carriage part key, and the carriage label when neither the content nor the
	/// catalogue names it.
	/// </summary>
	public const string CarriageKey = "carriage";

	private readonly ILogger<StationBuilder> _logger;
	private readonly IProductImageLocator _images;

	// Keys of conditions already reported by this builder, so each one is logged once.
	private readonly System.Collections.Concurrent.ConcurrentDictionary<string,byte> _reportedDigests
		= new(StringComparer.Ordinal);

	public StationBuilder(ILogger<StationBuilder> log, IProductImageLocator images) {
		_logger = log;
		_images = images;
	}

	/// <summary>
	/// Build the station quote. <paramref name="vision"/> is the camera tool figured by the vision
	/// rule; the camera line takes its amount and its components from it, and the license follows
	/// the camera as its own line.
	/// </summary>
	public StationQuote Build(
		StationSelection selection,
		ConfiguratorStructure structure,
		ConfiguratorContent content,
		PublishedCatalog catalog,
		VisionQuote? vision = null) {

		// Lines follow structure order: each step (with the license right after the camera), then
		// the torch, the included items, installation and integration. The page shows them in this
		// order.
		var lines = new List<StationLine>();

		foreach (var step in structure.Steps) {
			var line = BuildStepLine(step, selection, structure, content, catalog);
			if (line is null) {
				continue;
			}

			if (vision is not null && string.Equals(step.Key, "camera", StringComparison.OrdinalIgnoreCase)) {
				// The vision quote takes over the camera line's amount and components and marks it
				// Priced, whatever the catalogue lookup in BuildStepLine produced.
				line = line with { Amount = vision.EquipmentTotal, PriceState = LinePrice.Priced, Components = [.. vision.EquipmentLines] };
			}
			lines.Add(line);

			// The license goes straight after the camera so the two render together. A vision
			// quote with no license adds nothing here.
			if (vision is not null && string.Equals(step.Key, "camera", StringComparison.OrdinalIgnoreCase)) {
				var license = BuildLicenseLine(vision, content, catalog);
				if (license is not null) {
					lines.Add(license);
				}
			}
		}

		var torch = BuildTorchLine(selection, structure, content, catalog);
		if (torch is not null) {
			lines.Add(torch);
		}

		foreach (var included in structure.Included) {
			lines.Add(BuildIncludedLine(included, content, catalog, selection.Currency));
		}

		var installation = BuildInstallationLine(selection, structure, content, catalog);
		if (installation is not null) {
			lines.Add(installation);
		}

		var integration = BuildIntegrationLine(selection, structure, content, catalog);
		if (integration is not null) {
			lines.Add(integration);
		}

		DiscloseVisionFloor(lines, content, structure);

		// Reported once per catalogue digest, although this runs on every request.
		ReportOrphanClausesOnce(content, structure, catalog);

		// The total adds only amounts that are present. A line with no amount adds zero, and any
		// unpriced line turns the total into a floor, so it is never shown as complete.
		decimal total = 0;
		bool isFloor = false;
		foreach (var line in lines) {
			if (line.IsUnpriced) {
				isFloor = true;
			}

			// A NotSupplied or NoCharge line has an amount of 0m, so it adds nothing to the total
			// and does not make it a floor.
			total += line.Amount ?? 0m;
		}

		// The recurring fee is built apart from the lines and never joins the one-time total.
		var recurring = BuildRecurring(selection, structure, content, catalog);

		return new StationQuote(lines, total, isFloor, selection.Currency, catalog.IsEmpty, catalog.IsFallbackCopy) {
			ValuesFallbackLanguage = catalog.IsFallbackCopy ? FallbackLanguage(catalog) : null,
			// OFFERED vs CHARGED must never collapse.
			RecurringOffered = recurring,
			Recurring = selection.Boost ? recurring : null,
			TorchBullet = TorchBulletFor(torch, selection, structure),
			TrackReset = TrackResetFor(selection, structure)
		};
	}

	/// <summary>
	/// Report the authored consequence clauses that do not match the catalogue, once per digest:
	/// undeclared orphans and stale declarations as warnings, declared orphans as
	/// information. An authoring problem is named in the log; it never fails the render.
	/// </summary>
	private void ReportOrphanClausesOnce(ConfiguratorContent content, ConfiguratorStructure structure, PublishedCatalog catalog) {
		var digest = catalog.Catalog.Digest;
		// An empty digest is never recorded, so with no digest these reports are skipped on every
		// build instead of being written once under a shared empty key.
		if (digest.Length == 0 || !_reportedDigests.TryAdd(digest, 0)) {
			return;
		}

		var declared   = content.KnownOrphanNotes;
		var orphans    = content.OrphanNoteKeys(catalog.Catalog.Products);
		var undeclared = content.UndeclaredOrphanNoteKeys(catalog.Catalog.Products);
		var stale      = content.StaleOrphanDeclarations(catalog.Catalog.Products);

		if (undeclared.Count > 0) {
			_logger.LogWarning(
				"Configurator: {Count} authored consequence clause(s) match no row in catalog {Digest} and will NOT " +
				"render — the specification tables lose their meaning while still looking complete. Re-key them, or " +
				"key them by the stable pfeat- id, or delete them: {Orphans}",
				undeclared.Count, digest, string.Join(" · ", undeclared));
		}

		if (stale.Count > 0) {
			// The clause renders today, so the declaration looks right and does nothing.
			_logger.LogWarning(
				"Configurator: {Count} clause(s) are declared in known_orphan_notes but now MATCH a row in catalog " +
				"{Digest} — the catalogue published the feature, so the clause is live and the declaration is stale. " +
				"Remove the declaration and check the clause reads correctly there: {Stale}",
				stale.Count, digest, string.Join(" · ", stale));
		}

		if (orphans.Count > undeclared.Count) {
			// The declared orphans, with the reason each one is declared.
			_logger.LogInformation(
				"Configurator: {Count} authored clause(s) in catalog {Digest} are declared known orphans and do not " +
				"render — the catalogue publishes no such feature: {Declared}",
				orphans.Count - undeclared.Count, digest,
				string.Join(" · ", declared.Select(d => $"{d.Key} — {d.Value}")));
		}

		ReportUnresolvedBindingsOnce(structure, catalog, digest);
	}

	/// <summary>
	/// A configurator.yaml product binding that resolves to nothing is a catalogue data gap that
	/// stays silent on the page: it still renders (an option without a price, or a block absent).
	/// Undeclared gaps are warned; declared gaps (known_unresolved_bindings) are reported at
	/// Information, so the page is explainable. Called once per digest.
	/// </summary>
	private void ReportUnresolvedBindingsOnce(ConfiguratorStructure structure, PublishedCatalog catalog, string digest) {
		var all = structure.UnresolvedProductBindings(catalog);

		var undeclared = all.Where(u => !structure.KnownUnresolvedBindings.ContainsKey(u.ProductId)).ToList();
		if (undeclared.Count > 0) {
			_logger.LogWarning(
				"Configurator: {Count} product binding(s) in configurator.yaml resolve to nothing in catalog " +
				"{Digest}. The page still renders — an option without a price, or a block that is simply absent — " +
				"so this will not look like a fault: {Bindings}",
				undeclared.Count, digest, string.Join(" · ", undeclared.Select(u => $"{u.Where}: {u.ProductId} ({u.Why})")));
		}

		if (all.Count > undeclared.Count) {
			_logger.LogInformation(
				"Configurator: {Count} product binding(s) in catalog {Digest} are declared known gaps: {Bindings}",
				all.Count - undeclared.Count, digest,
				string.Join(" · ", structure.KnownUnresolvedBindings.Select(b => $"{b.Key} — {b.Value}")));
		}
	}

	/// <summary>
	/// Name the vision floor on the line that carries it: a neutral def table that names
	/// no sensor never tells a buyer what they are paying for.
	/// </summary>
	private static void DiscloseVisionFloor(List<StationLine> lines, ConfiguratorContent content, ConfiguratorStructure structure) {
		var camera = lines.FirstOrDefault(l => l.Product?.Role == "camera")?.Product;
		var machine = lines.FirstOrDefault(l => l.Product?.Role == "welding_machine");
		if (camera is null || machine is null) {
			return;
		}

		var disclosure = VisionWindow.Disclosure(camera, machine.Product, content, structure.Comparisons);
		if (disclosure is null) {
			return;
		}

		var specs = machine.Specs
			.Select(row => row.Name == disclosure.FeatureName
				? row with { Disclosure = disclosure.Text }
				: row)
			.ToList();
		// StationLine is a record, so the machine line is swapped in at its own index. IndexOf
		// finds it by value equality, which matches the first equal line, the same one
		// FirstOrDefault returned.
		lines[lines.IndexOf(machine)] = machine with { Specs = specs };
	}

	/// <summary>
	/// The single-option preview the route returns — the station is rebuilt from the whole
	/// selection with that option applied.
	/// </summary>
	public StationLine? Preview(
		string stepKey,
		string optionKey,
		StationSelection selection,
		ConfiguratorStructure structure,
		ConfiguratorContent content,
		PublishedCatalog catalog) {

		// The station is rebuilt in full, not the one line alone, because a line can depend on
		// other choices: the torch depends on the machine, and integration on the custom axes.
		return Build(selection.WithOption(stepKey, optionKey), structure, content, catalog).Line(stepKey);
	}

	private StationLine? BuildStepLine(
		StepDefinition step,
		StationSelection selection,
		ConfiguratorStructure structure,
		ConfiguratorContent content,
		PublishedCatalog catalog) {

		var selectedKey = SelectedOption(step.Key, selection);
		// A key that names no option falls back to the step default. An empty key from
		// SelectedOption, for a step it does not map, always lands on the default.
		var option = step.Option(selectedKey) ?? step.Default;
		if (option is null) {
			return null;
		}

		var stepCopy = content.StepCopyFor(step.Key);
		var optionCopy = stepCopy.OptionCopyFor(option.Key);

		// NoLine is checked after the copy is read, so an option that renders no line still
		// resolves its copy.
		if (option.NoLine) {
			return null;
		}

		// The axis step's two composite figures are neither a catalogue product nor a
		// per-mount rule, so they take their own builders.
		if (string.Equals(option.Composite, "track", StringComparison.OrdinalIgnoreCase)) {
			return BuildTrack(step, option, stepCopy, optionCopy, selection, structure, content, catalog);
		}

		if (string.Equals(option.Composite, "rotary", StringComparison.OrdinalIgnoreCase)) {
			return BuildRotary(step, option, stepCopy, optionCopy, selection, structure, content, catalog);
		}

		// Any resolver other than the MIG key and "tig" is priced as a fixed option, and that
		// includes a null resolver.
		return option.Resolver switch {
			MigResolverKey => BuildMig(step, option, stepCopy, optionCopy, selection, structure, content, catalog),
			"tig" => BuildTig(step, option, stepCopy, optionCopy, selection, structure, content, catalog),
			_ => BuildFixed(step, option, stepCopy, optionCopy, selection, structure, content, catalog)
		};
	}

	private StationLine BuildFixed(
		StepDefinition step,
		OptionDefinition option,
		StepCopy stepCopy,
		OptionCopy optionCopy,
		StationSelection selection,
		ConfiguratorStructure structure,
		ConfiguratorContent content,
		PublishedCatalog catalog) {

		var specProduct  = Resolve(option.EffectiveSpecProduct, step, catalog);
		var priceProduct = option.EffectivePriceProduct;

		IReadOnlyList<CatalogProduct> products = specProduct is not null ? [specProduct] : [];
		var specs    = Specs(products, content, catalog);

		// The price comes from the price product, which may differ from the spec product. A
		// missing spec row still lets the line be priced.
		var (amount, state, pricedIn) = PriceOf(priceProduct, option, option.IsProjectQuoted, catalog, selection.Currency);

		var line = new StationLine(
			StepKey: step.Key,
			OptionKey: option.Key,
			Kind: stepCopy.RailLabel,
			Title: string.IsNullOrWhiteSpace(optionCopy.Name) ? (specProduct?.Name ?? option.Key) : optionCopy.Name,
			Subtitle: string.IsNullOrWhiteSpace(optionCopy.Sub) ? null : optionCopy.Sub,
			Lead: string.IsNullOrWhiteSpace(optionCopy.Lead) ? null : optionCopy.Lead,
			Amount: amount,
			PriceState: state,
			Product: specProduct,
			Specs: specs,
			Description: DescriptionOf(specProduct, structure, content),
			Resolution: null,
			FreeTextValue: FreeTextOf(option, selection)) {
			// `also_spec_products:`: further tools sold with this line.
			Companions = CompanionSpecs(option, structure, catalog, content),
			Identity = IdentityRows(step.Role, specs, structure),
			PriceProductId = option.EffectivePriceProduct,
			PricedInCurrencies = pricedIn,
			LeadTime = catalog.LeadTime(option.EffectivePriceProduct),
			ProductHeading = HeadingOf(specProduct),
			ProductModelCode = ModelCodeOf(specProduct),
			ImagePath = _images.Find(option.EffectivePriceProduct ?? specProduct?.Id),
			HeroImagePath = _images.Find(specProduct?.Id ?? option.EffectivePriceProduct),
			// A slot whenever the option names a spec or a price product.
			HasImageSlot = option.EffectiveSpecProduct is not null || option.EffectivePriceProduct is not null,
			MissingRequiredFreeText = option.FreeTextRequired
				&& IsCustomAxis(step.Key, selection, structure)
				&& string.IsNullOrWhiteSpace(FreeTextOf(option, selection))
		};

		return line;
	}

	private StationLine BuildMig(
		StepDefinition step,
		OptionDefinition option,
		StepCopy stepCopy,
		OptionCopy optionCopy,
		StationSelection selection,
		ConfiguratorStructure structure,
		ConfiguratorContent content,
		PublishedCatalog catalog) {

		// The letter comes from the aluminium and pulse answers. The frame and letter together
		// pick the model row, and the series narrows the choice.
		var letter = MigResolver.Letter(selection.Aluminium, selection.Pulse);
		var model = structure.Resolvers.Mig.Resolve(selection.MigFrame, letter, selection.MigSeries);
		var product = Resolve(model?.Product, step, catalog);
		// No option is passed, so an authored not-supplied or no-charge flag never zeroes the
		// machine price. Only the catalogue decides it.
		var (amount, state, pricedIn) = PriceOf(model?.Product, null, false, catalog, selection.Currency);
		var specs = Specs(product is not null ? [product] : [], content, catalog);

		// A missing model row is logged on every build, not once, because the warning goes through
		// _logger directly and bypasses ReportOnce.
		if (model is null) {
			// The artifact lacks the (frame, letter) combination the two questions produced. The line
			// renders with no model attributes and no price.
			_logger.LogWarning(
				"Configurator: no MIG model row for frame {Frame} letter {Letter} (series {Series}, and no other " +
				"series publishes that pair either). configurator.yaml must name every (frame, letter) combination " +
				"the two questions can produce, priced or not.",
				selection.MigFrame, letter, selection.MigSeries);
		}

		return new StationLine(
			StepKey: step.Key,
			OptionKey: option.Key,
			Kind: stepCopy.RailLabel,
			Title: product?.Name ?? model?.Name ?? optionCopy.Name,
			Subtitle: string.IsNullOrWhiteSpace(optionCopy.Sub) ? null : optionCopy.Sub,
			Lead: string.IsNullOrWhiteSpace(optionCopy.Lead) ? null : optionCopy.Lead,
			Amount: amount,
			PriceState: state,
			Product: product,
			Specs: specs,
			Description: DescriptionOf(product, structure, content),
			Resolution: new MachineResolution(
				Letter: letter,
				LetterMeaning: content.Mig.LetterMeaning(letter),
				Frame: selection.MigFrame,
				FrameConsequence: content.Mig.FrameConsequence(selection.MigFrame))) {
			Identity = IdentityRows(step.Role, specs, structure),
			PriceProductId = model?.Product,
			PricedInCurrencies = pricedIn,
			LeadTime = catalog.LeadTime(model?.Product),
			ImagePath = _images.Find(model?.Product),
			HeroImagePath = _images.Find(model?.Product),
			HasImageSlot = model?.Product is not null
		};
	}

	private StationLine BuildTig(
		StepDefinition step,
		OptionDefinition option,
		StepCopy stepCopy,
		OptionCopy optionCopy,
		StationSelection selection,
		ConfiguratorStructure structure,
		ConfiguratorContent content,
		PublishedCatalog catalog) {

		var model = structure.Resolvers.Tig.Model(selection.TigFrame);
		var product = Resolve(model?.Product, step, catalog);
		var (amount, state, pricedIn) = PriceOf(model?.Product, null, false, catalog, selection.Currency);
		var specs = Specs(product is not null ? [product] : [], content, catalog);

		return new StationLine(
			StepKey: step.Key,
			OptionKey: option.Key,
			Kind: stepCopy.RailLabel,
			Title: product?.Name ?? model?.Name ?? optionCopy.Name,
			Subtitle: string.IsNullOrWhiteSpace(optionCopy.Sub) ? null : optionCopy.Sub,
			Lead: string.IsNullOrWhiteSpace(optionCopy.Lead) ? null : optionCopy.Lead,
			Amount: amount,
			PriceState: state,
			Product: product,
			Specs: specs,
			Description: DescriptionOf(product, structure, content),
			Resolution: new MachineResolution(
				Letter: null,
				LetterMeaning: null,
				Frame: selection.TigFrame,
				FrameConsequence: content.Tig.FrameConsequence(selection.TigFrame))) {
			Identity = IdentityRows(step.Role, specs, structure),
			PriceProductId = model?.Product,
			PricedInCurrencies = pricedIn,
			LeadTime = catalog.LeadTime(model?.Product),
			ImagePath = _images.Find(model?.Product),
			HeroImagePath = _images.Find(model?.Product),
			HasImageSlot = model?.Product is not null
		};
	}

	/// <summary>
	/// An item every station includes, priced from its catalogue product. The name is the
	/// authored copy when there is one, else the catalogue's name, else the key.
	/// </summary>
	private StationLine BuildIncludedLine(IncludedLine included, ConfiguratorContent content, PublishedCatalog catalog, string currency) {
		var product = catalog.Product(included.Product);
		var (amount, state, pricedIn) = PriceOf(included.Product, null, false, catalog, currency);
		// Authored copy wins only when it is non-empty. Empty copy falls back to the catalogue
		// name, and then to the key.
		var name = content.Included.TryGetValue(included.Key, out var authored) && authored.Length > 0
			? authored
			: product?.Name ?? included.Key;

		// This warning is logged on every build, and one is logged for each included item left
		// unpriced.
		if (state == LinePrice.AwaitingPrice) {
			_logger.LogWarning(
				"Configurator: included line '{Key}' has no published price in {Currency} (a data gap); the station " +
				"total is rendered as a floor and the gap is named on the review step.",
				included.Key, currency);
		}

		return new StationLine(
				StepKey: "included",
				OptionKey: included.Key,
				Kind: "",
				Title: name,
				Subtitle: null,
				Lead: null,
				Amount: amount,
				PriceState: state,
				Product: product,
				Specs: Specs(product is not null ? [product] : [], content, catalog),
				Description: null,
				Resolution: null) {
			PriceProductId = included.Product,
			PricedInCurrencies = pricedIn,
			LeadTime = catalog.LeadTime(included.Product),
			ImagePath = _images.Find(included.Product),
			HeroImagePath = _images.Find(included.Product),
			HasImageSlot = included.Product?.Length > 0
		};
	}

	/// <summary>
	/// The integration service, priced by how many axes the buyer supplies as custom.
	/// No product for that count means no line.
	/// </summary>
	private StationLine? BuildIntegrationLine(
		StationSelection selection,
		ConfiguratorStructure structure,
		ConfiguratorContent content,
		PublishedCatalog catalog) {

		// The count runs from 0 to 2, cobot plus machine. It selects the integration product, and
		// a count with no product means no line.
		var customAxes = 0;
		if (IsCustomAxis("cobot", selection, structure)) {
			customAxes++;
		}
		if (IsCustomAxis("machine", selection, structure)) {
			customAxes++;
		}

		var productId = structure.Integration.ProductFor(customAxes);
		if (productId is null) {
			_logger.LogInformation(
				"Configurator: {Count} axes need integrating, so no integration line is shown.", customAxes);
			return null;
		}

		var (amount, state, pricedIn) = PriceOf(productId, null, false, catalog, selection.Currency);
		if (state == LinePrice.AwaitingPrice) {
			_logger.LogWarning(
				"Configurator: the integration service for {Count} custom axes ({Id}) is not published; the station " +
				"total is a floor and the gap is named on the review step.",
				customAxes, productId);
		}

		var product = catalog.Product(productId);
		var name = content.Included.TryGetValue(structure.Integration.Key, out var authored) && authored.Length > 0
			? authored
			: product?.Name ?? structure.Integration.Key;

		return new StationLine(
				StepKey: "included",
				OptionKey: structure.Integration.Key,
				Kind: "",
				Title: name,
				Subtitle: null,
				Lead: null,
				Amount: amount,
				PriceState: state,
				Product: product,
				Specs: Specs(product is not null ? [product] : [], content, catalog),
				Description: null,
				Resolution: null) {
			PriceProductId = productId,
			PricedInCurrencies = pricedIn,
			LeadTime = catalog.LeadTime(productId),
			ImagePath = _images.Find(productId),
			HeroImagePath = _images.Find(productId),
			HasImageSlot = true
		};
	}

	/// <summary>
	/// The vision license as its own line beside the camera it is sold with. Its specification
	/// block renders from its own catalogue row.
	/// </summary>
	private StationLine BuildLicenseLine(VisionQuote vision, ConfiguratorContent content, PublishedCatalog catalog) {
		var item = vision.License;
		if (item is null) {
			// The null is returned through a non-null signature. Build checks the result for null
			// before adding it.
			return null!;
		}

		var product = catalog.Product(item.ProductId);
		// Buyer-facing copy in the switchable language; the rule's own label is the fallback.
		var note = content.Included.TryGetValue("license", out var copied) && copied.Length > 0 ? copied : item.Label;

		return new StationLine(
				StepKey: "included",
				OptionKey: "license",
				Kind: "",
				Title: note,
				Subtitle: item.SubLabel,
				Lead: null,
				Amount: item.Amount,
				PriceState: LinePrice.Priced,
				Product: product,
				Specs: Specs(product is not null ? [product] : [], content, catalog),
				Description: null,
				Resolution: null) {
			PriceProductId = item.ProductId,
			LeadTime = catalog.LeadTime(item.ProductId),
			ImagePath = _images.Find(item.ProductId),
			HeroImagePath = _images.Find(item.ProductId),
			HasImageSlot = item.ProductId?.Length > 0,
			// The license item itself, so the line shows what the rule charged.
			Components = [item]
		};
	}

	/// <summary>
	/// The recurring addon: the per-period fee the artifact publishes, with its period,
	/// so the page can show it under the one-time grand total. It is never folded into the
	/// station total. An addon the deployment declares but cannot offer returns null
	/// and is reported once per condition.
	/// </summary>
	private RecurringOffer? BuildRecurring(
		StationSelection selection,
		ConfiguratorStructure structure,
		ConfiguratorContent content,
		PublishedCatalog catalog) {

		// An artifact naming no addon, or configurator.yaml having no `addon:` block, is a normal
		// state: the page stays complete and this returns null without a warning.
		var addon = structure.Addon;
		var productId = addon?.Product;
		// This returns for a null addon, a null product and an empty product alike, and logs no
		// warning in any of those cases.
		if (productId is not { Length: > 0 }) {
			return null;
		}

		var currency = selection.Currency;

		// No price for this currency → not offered. Never a guess in the wrong currency.
		if (catalog.Price(productId, currency)?.Net is not { } net) {
			return NotOffered("the artifact publishes no price for it in this currency");
		}

		// The cadence is NEVER the label's to supply — it is the catalogue's.
		var recurrence = catalog.Priced(productId)?.Recurrence;
		if (recurrence is not { IsWellFormed: true }) {
			return NotOffered(
				"the artifact carries the price but no well-formed `recurrence:` block, so nothing states that this amount is per-period");
		}

		// The ! on addon is safe here because a null addon already returned at the product check
		// above.
		if (!string.Equals(recurrence.Per, addon!.ExpectRecurrence, StringComparison.OrdinalIgnoreCase)) {
			return NotOffered(
				$"the artifact says the price is per '{recurrence.Per}' and configurator.yaml expects " +
				$"'{addon.ExpectRecurrence}' — a cadence reprice must not reach a buyer mislabelled");
		}

		// The BILLED figure, from the catalogue's billing term. Absent in this
		// currency → not offered rather than guessed.
		var billingTerm = recurrence.Term("billing");
		if (billingTerm?.NetIn(currency) is not { } totalNet) {
			return NotOffered(
				"the artifact publishes no 'billing' term in this currency, so the invoiced amount " +
				"cannot be stated beside the quoted one");
		}

		// The PREPAID figure, from the catalogue's single prepaid term.
		var prepaidTerms = recurrence.Terms.Where(t => string.Equals(t.Key, "prepaid", StringComparison.OrdinalIgnoreCase)).OrderBy(t => t.Months).ToList();
		decimal? prepaidTotal = null;
		int? coverageMonths   = null;
		// A single prepaid term with no price in this currency leaves both values null and logs no
		// warning.
		if (prepaidTerms.Count == 1 && prepaidTerms[0].NetIn(currency) is { } pn) {
			prepaidTotal   = pn;
			coverageMonths = prepaidTerms[0].Months;
		} else if (prepaidTerms.Count > 1) {
			_logger.LogWarning(
				"Configurator: the addon ({Product}) publishes {Count} prepaid terms and the page can show one. " +
				"No prepaid figure is rendered — an offer that silently drops a commercial option the buyer " +
				"was shown is worse than one that states none. Volume tiers on a recurring fee are out of scope; " +
				"this is the seam where that decision would be revisited.",
				productId, prepaidTerms.Count);
		}

		// The amount and the PERIOD must come from the same source. A figure whose
		// period rests on a string the authoring omitted is not shown.
		var missing = content.Addon.Missing(recurrence.Per, billingTerm.Months, coverageMonths);
		if (missing.Count > 0) {
			return NotOffered(
				$"this language's content is missing {missing.Count} required addon string(s) " +
				$"[{string.Join(", ", missing)}] — the amount and the period come from different sources " +
				"and a price with no period is a one-time charge");
		}

		return new RecurringOffer(
				ProductId: productId, Amount: net, Currency: currency,
				Per: recurrence.Per, MinimumTermMonths: addon.MinimumTermMonths,
				BilledAmount: totalNet, BilledMonths: billingTerm.Months,
				PrepaidAmount: prepaidTotal, PrepaidMonths: coverageMonths);

		// `reason` says why only; the warning adds the product, language, currency and digest. The
		// dedup key names the concrete condition, so each one is written once, not on every visit.
		RecurringOffer? NotOffered(string reason) {
			// The key holds the reason text, so each distinct failure for a digest, language and
			// currency pair is written once per builder instance.
			var dedup = $"addon|{catalog.Catalog.Digest}|{catalog.Catalog.Language}|{currency}|{reason}";
			if (_reportedDigests.TryAdd(dedup, 0)) {
				_logger.LogWarning(
					"Configurator: the recurring addon ({Product}) is NOT OFFERED in {Language}/{Currency} on catalog " +
					"{Digest} — {Reason}. The page still renders and is otherwise complete and priced, so this will " +
					"not look like a fault: a suppressed addon and an addon we never offered are the same page.",
					productId, catalog.Catalog.Language, currency, catalog.Catalog.Digest, reason);
			}

			return null;
		}
	}

	/// <summary>
	/// The installation line. Source of price: the catalogue, never a
	/// module constant or a CMS figure.
	/// </summary>
	private StationLine? BuildInstallationLine(
		StationSelection selection,
		ConfiguratorStructure structure,
		ConfiguratorContent content,
		PublishedCatalog catalog) {

		var declared = structure.Installation;
		if (declared is null) {
			// No installation block: nothing to decide, nothing to warn about.
			return null;
		}

		// A product published in no currency at all renders no line. Reported once per
		// artifact, because this runs once per request.
		var probe = catalog.Priced(declared.Product);
		// Only a product with no net price in any currency is suppressed here. One priced only in
		// another currency still renders, as NotPricedInThisCurrency.
		if (probe is null || probe.Net.Values.All(p => p.Net is null)) {
			ReportOnce(
				$"installation-unpublished|{catalog.Catalog.Digest}",
				"Configurator: installation ({Id}) is not published in ANY currency, so no installation line " +
				"renders and the set's price still covers it exactly as it does today. That is the planned " +
				"order — the product is created and the set is repriced in the same release — but until both " +
				"land, the separate 4 000 line does not exist and the site cannot show it.",
				declared.Product);
			return null;
		}

		// A quoted site has no figure on this page — never a 0.
		var quoted = selection.Site == SiteCondition.NotMet;

		var product = catalog.Product(declared.Product);

		// A quoted site always gets a null amount with QuotedPerProject, and the catalogue is not
		// consulted. That keeps the figure from showing as 0.
		var (amount, state, pricedIn) = quoted
			? ((decimal?)null, LinePrice.QuotedPerProject, (IReadOnlyList<string>)[])
			: PriceOf(declared.Product, null, false, catalog, selection.Currency);

		// The qualifying site conditions are authored copy; rendering without
		// them is reported once per artifact and language.
		if (content.Installation.Conditions.Count == 0) {
			ReportOnce(
				$"installation-conditions|{catalog.Catalog.Digest}|{catalog.Catalog.Language}",
				"Configurator: installation renders in {Language} with NO authored site conditions. " +
				"The buyer is asked whether their site qualifies without being told what qualifying means, which " +
				"makes the priced default an assumption they cannot check.",
				catalog.Catalog.Language);
		}

		var title = string.IsNullOrWhiteSpace(content.Installation.LineTitle) ? (product?.Name ?? declared.Key) : content.Installation.LineTitle;

		var line = new StationLine(
				StepKey: declared.Key,
				OptionKey: StationSelection.SiteName(selection.Site),
				Kind: "",
				Title: title,
				Subtitle: null,
				Lead: null,
				Amount: amount,
				PriceState: state,
				Product: product,
				Specs: Specs(product is not null ? [product] : [], content, catalog),
				Description: null,
				Resolution: null) {
			PriceProductId = declared.Product,
			PricedInCurrencies = pricedIn,
			LeadTime = catalog.LeadTime(declared.Product),
			ImagePath = _images.Find(declared.Product),
			HeroImagePath = _images.Find(declared.Product),
			HasImageSlot = declared.Product?.Length > 0
		};

		return line;
	}

	/// <summary>
	/// Report once per key — render inputs that are authored (copy, content) can change per
	/// request without the package artifact changing, so a route-render warning keyed
	/// off the catalog digest alone would repeat on every visit.
	/// </summary>
	private void ReportOnce(string key, string message, params object[] arguments) {
		// TryAdd is atomic on the concurrent dictionary, so parallel requests log a key only once.
		// The set grows with every distinct key for the builder's lifetime.
		if (_reportedDigests.TryAdd(key, 0)) {
			_logger.LogWarning(message, arguments);
		}
	}

	/// <summary>
	/// The torch line. The chosen variant's catalogue product prices it; with the torch
	/// not chosen the line stays, unsupplied and at zero, without its detail.
	/// </summary>
	private StationLine? BuildTorchLine(
		StationSelection selection,
		ConfiguratorStructure structure,
		ConfiguratorContent content,
		PublishedCatalog catalog) {

		var torch = structure.Torch;
		if (torch is null) {
			return null;
		}
		// A torch block that is not on renders no line. The content-price warning only explains
		// that state, and it is reported once.
		if (!torch.IsOn) {
			// The torch is a CATALOGUE product and a content price is a second authority for it.
			if (torch.DeclaresContentPrice) {
				ReportOnce("torch-content-price",
					"Configurator: the `torch:` block declares `net_pln:`. The torch is priced from its variants' "
					+ "ERP products and a content figure is a second authority for that price, so no torch line "
					+ "renders. Delete `net_pln:`.");
			}
			return null;
		}
		// The torch is a MIG accessory; on any other set it does not appear.
		if (!MachineIsMig(selection, structure)) {
			return null;
		}

		// Only the variants the page offers can be chosen.
		var offered = torch.Offered(catalog);
		if (offered.Count == 0) {
			return null;
		}

		TorchVariantDefinition variant;
		if (selection.IsUpdateMode) {
			// Update mode: the chosen variant is pinned, so it must be chosen and still offered.
			if (!selection.Torch || selection.TorchVariant is null) {
				return null;
			}

			var existing = offered.FirstOrDefault(v => string.Equals(v.Key, selection.TorchVariant, StringComparison.OrdinalIgnoreCase));
			if (existing is null) {
				return null;
			}

			variant = existing;
		} else {
			// Outside update mode, an unknown or null variant falls back to the first offered
			// variant. offered[0] is safe because an empty list already returned above.
			variant = offered.FirstOrDefault(v => string.Equals(v.Key, selection.TorchVariant, StringComparison.OrdinalIgnoreCase))
				?? offered[0];
		}

		// The requested angle when the range accepts it, else the default.
		var angle = selection.TorchAngle is { } requested && torch.Angle.Accepts(requested)
			? requested
			: torch.Angle.Default;

		decimal? amount;
		LinePrice state;
		IReadOnlyList<string> pricedIn;
		// An unchosen torch still renders, at zero and NotSupplied, which adds nothing to the
		// total and does not make it a floor.
		if (!selection.Torch) {
			amount   = 0m;
			pricedIn = [];
			state    = LinePrice.NotSupplied;
		} else {
			(amount, state, pricedIn) = PriceOf(variant.Product, null, false, catalog, selection.Currency);
		}

		var product     = catalog.Product(variant.Product);
		var title       = content.Torch.LineTitle is { Length: > 0 } lineTitle ? lineTitle : torch.Key;
		var variantName = content.Torch.VariantName(variant.Key);
		var noun        = variantName is { Length: > 0 } ? variantName : variant.Key;
		// Specs are computed only to supply identity rows. The line itself carries an empty Specs
		// list.
		var specs       = product is null ? new List<SpecRow>() : Specs([product], content, catalog);

		return new StationLine(
				StepKey: torch.Key,
				OptionKey: selection.Torch ? variant.Key : "off",
				Kind: selection.Torch ? title : "",
				Title: selection.Torch ? noun : title,
				Subtitle: null,
				Lead: null,
				Amount: amount,
				PriceState: state,
				Product: product,
				Specs: [],
				Description: null,
				Resolution: null) {
				IsTorch = true,
				PriceProductId = variant.Product,
				PricedInCurrencies = pricedIn,
				HasImageSlot = true,
				ImagePath = _images.Find(variant.Product),
				HeroImagePath = _images.Find(variant.Product),
				LeadTime = catalog.LeadTime(variant.Product),
				Identity = selection.Torch ? IdentityRows(torch.Key, specs, structure) : [],
				// The detail the flyout reads from — the chosen variant, the angle and the offered variants.
				TorchDetail = selection.Torch
					? new TorchLineDetail(
						VariantKey: variant.Key,
						Angle: angle,
						AngleIdentity: TorchCopy.WithDegrees(content.Torch.AngleIdentity, angle),
						AngleDefault: torch.Angle.Default,
						AngleMin: torch.Angle.Min,
						AngleMax: torch.Angle.Max,
						// Only what the page OFFERS — and the chosen one is always among them.
						Choices: offered.Select(v => {
							var name  = content.Torch.VariantName(v.Key);
							// A variant priced only in another currency, or awaiting a price,
							// shows no amount in the choice list.
							var price = PriceOf(v.Product, null, false, catalog, selection.Currency);
							return new TorchVariantChoice(
								Key: v.Key,
								Label: name is { Length: > 0 } ? name : v.Key,
								Amount: price.State == LinePrice.Priced ? price.Amount : null,
								Selected: ReferenceEquals(v, variant));
						}).ToList())
					: null
			};
	}

	/// <summary>
	/// Whether the machine step resolved to the MIG family row. Only a MIG set carries a torch.
	/// </summary>
	private static bool MachineIsMig(StationSelection selection, ConfiguratorStructure structure) {
		var step   = structure.Step("machine");
		var option = step?.Option(SelectedOption("machine", selection)) ?? step?.Default;
		return string.Equals(option?.Resolver, MigResolverKey, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Which torch bullet the section shows for this set.
	/// </summary>
	private static TorchBullet TorchBulletFor(StationLine? torch, StationSelection selection, ConfiguratorStructure structure) {
		var prepayLine = structure.Torch;
		if (prepayLine is null || !prepayLine.IsOn) {
			return TorchBullet.NotOffered;
		}
		// A priced torch line: the order carries the torch.
		if (torch is not null && torch.PriceState == LinePrice.Priced) {
			return TorchBullet.None;
		}
		if (torch is null && IsTigSet(selection, structure)) {
			return TorchBullet.Tig;
		}
		return torch is null && IsOwnMachine(selection, structure) ? TorchBullet.Own : TorchBullet.Plain;
	}

	/// <summary>
	/// A machine the buyer supplies themselves: the chosen machine option is marked not supplied.
	/// </summary>
	private static bool IsOwnMachine(StationSelection selection, ConfiguratorStructure structure) {
		var machine = structure.Step("machine");
		var chosen  = machine?.Option(SelectedOption("machine", selection)) ?? machine?.Default;
		return chosen?.NotSupplied is true;
	}

	/// <summary>
	/// A TIG set: a MIG torch does not fit it. Read from the machine step's resolver — the step
	/// already owns the MIG/TIG vocabulary.
	/// </summary>
	private static bool IsTigSet(StationSelection selection, ConfiguratorStructure structure) {
		var machine = structure.Step("machine");
		var chosen  = machine?.Option(SelectedOption("machine", selection)) ?? machine?.Default;
		return string.Equals(chosen?.Resolver, "tig", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Whether the step's chosen option asks the integration question and the buyer answered that
	/// the cobot or the machine is custom.
	/// </summary>
	private static bool IsCustomAxis(string stepKey, StationSelection selection, ConfiguratorStructure structure) {
		var option = structure.Step(stepKey)?.Option(SelectedOption(stepKey, selection));
		// An option without the integration question never counts as custom, whatever the buyer's
		// flag says. A step key that matches no option counts as not custom.
		if (option?.IntegrationQuestion is null) {
			return false;
		}

		return stepKey switch {
			"cobot" => selection.CobotIsCustom,
			"machine" => selection.MachineIsCustom,
			_ => false
		};
	}

	private static string SelectedOption(string stepKey, StationSelection selection) => stepKey switch {
		"camera" => selection.Camera,
		"cobot"  => selection.Cobot,
		"machine" => selection.Machine,
		"axis" => selection.Axis,
		_ => ""
	};

	/// <summary>Buyer-supplied free text for the axis that carries it.</summary>
	private static string? FreeTextOf(OptionDefinition option, StationSelection selection) => option.FreeText switch {
		"cobot_model" => selection.CobotModel,
		"machine_model" => selection.MachineModel,
		_ => null
	};

	/// <summary>
	/// The line's head: the family when the name splits into family and code (the code then
	/// renders on its own line), else the whole name.
	/// </summary>
	private static string? HeadingOf(CatalogProduct? product) {
		if (product is null) {
			return null;
		}

		// No code after the family: the caller keeps the whole name as the head.
		return Tail(product) is null ? (string.IsNullOrEmpty(product.Name) ? null : product.Name) : product.Family;
	}

	/// <summary>
	/// The product's own code: everything after <c>family</c> + whitespace in <c>name</c>. Null when
	/// the product publishes no family, no name, a name not starting with the family, or nothing
	/// after it.
	/// </summary>
	private static string? ModelCodeOf(CatalogProduct? product) => product is null ? null : Tail(product);

	/// <summary>
	/// The one derivation HeadingOf and ModelCodeOf share, so every caller reads the same answer.
	/// </summary>
	private static string? Tail(CatalogProduct product) {
		var family = product.Family;
		if (family is not { Length: > 0 } || product.Name is not { Length: > 0 } name) {
			return null;
		}
		// The family must be a whole-word prefix of the name. With family "Ax", "Ax 200" gives the
		// tail "200", while "Axis 2" and "Ax" give null.
		if (!name.StartsWith(family, StringComparison.OrdinalIgnoreCase)) {
			return null;
		}

		var tail = name[family.Length..];
		if (tail.Length == 0 || !char.IsWhiteSpace(tail[0])) {
			return null;
		}

		// Trimming after the whitespace check turns "Ax   " into an empty tail, so the result is
		// null.
		tail = tail.Trim();
		return tail.Length > 0 ? tail : null;
	}

	/// <summary>
	/// The line's companion products' specifications. A companion with no catalogue row
	/// is skipped and logged — at Information when declared in known_unresolved_bindings, else as
	/// a warning.
	/// </summary>
	private List<CompanionSpec> CompanionSpecs(
		OptionDefinition option,
		ConfiguratorStructure structure,
		PublishedCatalog catalog,
		ConfiguratorContent content) {

		var specs = new List<CompanionSpec>(option.AlsoSpecProducts.Count);
		foreach (var id in option.AlsoSpecProducts) {
			var product = catalog.Product(id);
			if (product is null) {
				// A missing companion is logged on every build, as Information when declared and
				// as a warning when not. The line keeps the companions that resolved.
				if (structure.KnownUnresolvedBindings.TryGetValue(id, out var why)) {
					_logger.LogInformation(
						"Configurator: option '{Option}' names spec product {Id}, which the catalogue does not publish. " +
						"This is a DECLARED gap, not a fault — its specification block is absent by decision: {Why}",
						option.Key, id, why);
				} else {
					_logger.LogWarning(
						"Configurator: option '{Option}' names spec product {Id}, which is not published and is NOT " +
						"declared in known_unresolved_bindings. The card loses a whole specification block and still " +
						"looks complete. Fix the binding, or declare it with a reason.",
						option.Key, id);
				}
				continue;
			}

			specs.Add(new CompanionSpec(
				product.Name,
				Specs([product], content, catalog)));
		}
		return specs;
	}

	/// <summary>
	/// Resolve a product id, reporting (never failing) a missing or role-mismatched binding.
	/// </summary>
	private CatalogProduct? Resolve(string? productId, StepDefinition step, PublishedCatalog catalog) {
		if (string.IsNullOrWhiteSpace(productId)) {
			return null;
		}

		var product = catalog.Product(productId);
		if (product is null) {
			_logger.LogInformation(
				"Configurator: product {Id} is bound on step '{Step}' but is not in the published catalog. " +
				"Rendering the option without a specification or a price.", productId, step.Key);
			return null;
		}

		// A role mismatch is only logged. The product is still returned and used. An empty step
		// role skips this check.
		if (step.Role.Length > 0 && !string.Equals(product.Role, step.Role, StringComparison.OrdinalIgnoreCase)) {
			// A configurator.yaml defect, not a catalogue defect.
			_logger.LogError(
				"Configurator: product {Id} carries role '{Actual}' but is bound on step '{Step}', which " +
				"requires role '{Expected}'. Check configurator.yaml against the published catalog.",
				productId, product.Role, step.Key, step.Role);
		}

		return product;
	}

	/// <summary>
	/// The line's figure, its price state, and — when it is priced only in other currencies —
	/// those currencies. A product on request, or with no price anywhere, awaits a
	/// price.
	/// </summary>
	private static (decimal? Amount, LinePrice State, IReadOnlyList<string> PricedIn) PriceOf(
		string? productId,
		OptionDefinition? option,
		bool quotedPerProject,
		PublishedCatalog catalog,
		string currency) {

		// Zero-cost options are an authored fact, decided before any catalogue lookup.
		if (option?.NotSupplied == true) {
			return (0m, LinePrice.NotSupplied, []);
		}

		if (option?.NoCharge == true) {
			return (0m, LinePrice.NoCharge, []);
		}

		// A price in the current currency always wins, even for an option quoted per project or a
		// product marked on request.
		if (catalog.Price(productId, currency)?.Net is { } net) {
			return (net, LinePrice.Priced, []);
		}

		if (quotedPerProject) {
			return (null, LinePrice.QuotedPerProject, []);
		}

		if (catalog.Product(productId)?.PriceOnRequest is true) {
			return (null, LinePrice.AwaitingPrice, []);
		}

		// Currency codes are upper-cased and sorted ordinally. For example, net prices in "eur"
		// and "pln" give ["EUR", "PLN"].
		var pricedIn = catalog.Priced(productId)?.Net
			.Where(p => p.Value.Net is not null)
			.Select(p => p.Key.ToUpperInvariant())
			.OrderBy(c => c, StringComparer.Ordinal)
			.ToList()
			?? [];

		return pricedIn.Count > 0
			? (null, LinePrice.NotPricedInThisCurrency, pricedIn)
			: (null, LinePrice.AwaitingPrice, []);
	}

	/// <summary>
	/// Identity rows: the spec rows whose keys the summary declares for the role, in the
	/// declared order, limited to rows the article actually publishes.
	/// </summary>
	private static List<SpecRow> IdentityRows(string? role, IReadOnlyList<SpecRow> specs, ConfiguratorStructure structure) {
		var keys = structure.Summary.IdentityKeys(role);
		if (keys.Count == 0 || specs.Count == 0) {
			return [];
		}

		var rows = new List<SpecRow>(keys.Count);
		foreach (var key in keys) {
			// First match wins.
			var spec = specs.FirstOrDefault(s => string.Equals(s.Key, key, StringComparison.OrdinalIgnoreCase));
			if (spec is not null) {
				rows.Add(spec);
			}
		}
		return rows;
	}

	private List<SpecRow> Specs(
		IReadOnlyList<CatalogProduct> products,
		ConfiguratorContent content,
		PublishedCatalog catalog) {

		// Null when the catalogue declares no fallback language, or when its fallback is its own
		// language: then no field is substitution text.
		var catalogFallback = LabelFallbackLanguage(catalog);

		var specs = new List<SpecRow>();
		var seen  = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		foreach (var product in products) {
			foreach (var feature in product.Features) {
				// Features are de-duplicated by key across all products, case-insensitively. The
				// first product's row wins.
				if (!seen.Add(feature.Key)) {
					continue;
				}

				specs.Add(new SpecRow(
					feature.Name,
					feature.Display,
					content.FeatureNote(product.Family, product.Role, feature.Name, feature.Key),
					null) {
						// The stable artifact key, independent of the translated label.
						Key = feature.Key,
						// Translation provenance is declared by the artifact, never recovered.
						LabelTranslated = feature.NameTranslated,
						LabelFallbackLanguage = feature.NameTranslated ? null : catalogFallback,
						ValueFallbackLanguage = feature.ValueTranslated ? null : catalogFallback
					});
			}
		}
		return specs;
	}

	/// <summary>
	/// The artifact's declared fallback language, or `null` when there is none or it
	/// is the catalogue's own language.
	/// </summary>
	private static string? LabelFallbackLanguage(PublishedCatalog catalog)
		=> FallbackLanguage(catalog);

	private static string? FallbackLanguage(PublishedCatalog catalog) {
		var declared = catalog.Catalog.FallbackLanguage;
		return declared is { Length: > 0 }
			&& !string.Equals(catalog.Catalog.Language, declared, StringComparison.OrdinalIgnoreCase)
				? declared
				: null;
	}

	/// <summary>
	/// The VENDOR'S description, attributed to its family; a product with
	/// none keeps its absence.
	/// </summary>
	private CatalogDescription? DescriptionOf(
		CatalogProduct? product,
		ConfiguratorStructure structure,
		ConfiguratorContent content) {

		if (product?.Description is not { Length: > 0 }) {
			return null;
		}

		// Mechanical, not a claim: the vendor's robot-support phrases are stripped.
		// What we support stays ours to say once.
		var (sanitised, removed) = VendorCopy.Sanitise(product.Description, structure.VendorCopy.StripPhrases);
		if (removed) {
			_logger.LogInformation(
				"Configurator: removed a vendor robot-support claim from the description of {Id}. "
				+ "Our own robot-support statement is authored copy.", product.Id);
		}

		// A description stripped down to nothing becomes null, the same as a product that has no
		// description.
		return sanitised.Length == 0 ? null : new CatalogDescription(sanitised, product.Family, removed);
	}

	/// <summary>
	/// The linear track: a carriage plus the sections the buyer asked for, each priced from the
	/// catalogue, with a composition and a subtotal the page can show.
	/// </summary>
	private StationLine BuildTrack(
		StepDefinition step,
		OptionDefinition option,
		StepCopy stepCopy,
		OptionCopy optionCopy,
		StationSelection selection,
		ConfiguratorStructure structure,
		ConfiguratorContent content,
		PublishedCatalog catalog) {

		var track = structure.ExternalAxis.Track;
		if (!track.IsDeclared) {
			ReportOnce("track-undeclared",
				"Configurator: the axis step offers a `composite: track` option but configurator.yaml "
				+ "declares no `external_axis.track` block, so no track line can be built.");
			// The null is returned through a non-null signature. BuildStepLine returns it as a
			// nullable line, and Build then skips it.
			return null!;
		}

		var copy     = content.ExternalAxis;
		var currency = selection.Currency;

		TrackPart Priced(string key, string label, int lengthM, int count, string productId) {
			var (amount, state, pricedIn) = PriceOf(productId, null, false, catalog, currency);
			return new TrackPart(key, label, lengthM, count, amount, state, productId, pricedIn);
		}

		var carriageLabel = copy.CarriageLabel is { Length: > 0 } authored
			? authored
			: catalog.Product(track.CarriageProduct)?.Name ?? CarriageKey;
		// The carriage always has a count of 1, so every track prices it. Sections take their
		// counts from the selection.
		var carriage = Priced(CarriageKey, carriageLabel, 0, 1, track.CarriageProduct);

		var sections = track.Sections
			.Select(s => {
				var label = copy.SectionLabel is { Length: > 0 } stamp
					? string.Format(System.Globalization.CultureInfo.InvariantCulture, stamp, s.LengthM)
					: catalog.Product(s.Product)?.Name ?? s.Key;
				return Priced(s.Key, label, s.LengthM, selection.Track.Of(s.Key), s.Product);
			})
			.ToList();

		var trackQuote = new TrackQuote(
			track.MaxLengthM,
			carriage,
			sections,
			Composition(carriage, sections, copy),
			SubtotalOf(sections, copy));

		// A part the buyer did not ask for contributes nothing, to the price too.
		var supplied = trackQuote.Parts.Where(p => p.Count > 0).ToList();

		// Amount over what IS priced. Unpriced parts add zero, and the state names
		// why the rest is missing rather than presenting a partial sum as a total.
		var priced        = supplied.Where(p => p.IsPriced).ToList();
		// Each part's Amount is already its unit price times its Count, so two sections at 100
		// each add 200.
		var total         = priced.Count > 0 ? (decimal?)priced.Sum(p => p.Amount ?? 0m) : null;
		IReadOnlyList<string> pricedIn = [];
		LinePrice state;

		// When nothing is supplied, both counts are zero and the state is Priced with a null
		// amount.
		if (priced.Count == supplied.Count) {
			state = LinePrice.Priced;
		} else if (supplied.Any(p => p.State == LinePrice.AwaitingPrice)) {
			state = LinePrice.AwaitingPrice;
		} else {
			state   = LinePrice.NotPricedInThisCurrency;
			pricedIn = supplied.Where(p => !p.IsPriced).SelectMany(p => p.PricedInCurrencies).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(c => c, StringComparer.Ordinal).ToList();
		}

		if (state == LinePrice.AwaitingPrice) {
			_logger.LogWarning(
				"Configurator: the linear track is only partly priced in {Currency} — {Missing} publish no "
				+ "figure. The total is a floor and the gap is named on the review step.",
				currency, string.Join(", ", supplied.Where(p => p.State == LinePrice.AwaitingPrice).Select(p => p.ProductId)));
		}

		return new StationLine(
				StepKey: step.Key,
				OptionKey: option.Key,
				Kind: stepCopy.RailLabel,
				Title: optionCopy.Name is { Length: > 0 } ? optionCopy.Name : option.Key,
				Subtitle: null,
				Lead: FormatLengths(optionCopy.Lead, [.. track.Sections.Select(s => s.LengthM)], track.MaxLengthM),
				Amount: total,
				PriceState: state,
				// A track is not one catalogue object; its parts are.
				Product: null,
				Specs: [],
				Description: null,
				Resolution: null) {
				Track = trackQuote,
				PricedInCurrencies = pricedIn,
				// A track is built per order, so there is no single picture to look up.
				HasImageSlot = false
			};
	}

	private static string Composition(TrackPart carriage, IReadOnlyList<TrackPart> sections, ExternalAxisCopy copy) {
		var made = sections.Where(s => s.Count > 0).ToList();
		if (made.Count == 0) {
			return copy.CompositionEmpty;
		}

		var carriageLabel = copy.CompositionCarriage is { Length: > 0 } shown ? shown : carriage.Label;

		var lengths = string.Join(" + ", made.Select(s => string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{s.Count} × {s.LengthM} m")));
		// The metres are count times length. For example, 2 × 3 m + 1 × 1 m gives 7 m.
		var total   = made.Sum(s => s.Count * s.LengthM);
		return string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{carriageLabel} + {lengths} = {total} m");
	}

	private static string SubtotalOf(IReadOnlyList<TrackPart> sections, ExternalAxisCopy copy) {
		// This sums over every section, but a section with a count of zero adds nothing, so the
		// result matches the composition total.
		var total = sections.Sum(s => s.Count * s.LengthM);
		return total != 0
			? string.Format(System.Globalization.CultureInfo.InvariantCulture, copy.Subtotal, total)
			: copy.SubtotalEmpty;
	}

	/// <summary>
	/// Substitute the section lengths (authored first, then the cap) into the line's authored
	/// length text. The content file owns the phrasing.
	/// </summary>
	internal static string? FormatLengths(string? template, IReadOnlyList<int> lengths, int max) {
		if (string.IsNullOrWhiteSpace(template)) {
			return null;
		}
		// The section lengths fill {0} to {n-1} and the cap fills {n}. For example, lengths [1, 2]
		// and a max of 12 fill {0}, {1} and {2} as 1, 2 and 12.
		var args = lengths.Cast<object>().Append(max).ToArray();
		return string.Format(System.Globalization.CultureInfo.InvariantCulture, template, args);
	}

	/// <summary>
	/// The track reset notice travels with the selection: non-null only while
	/// the axis is the track and the selection names where the reset starts.
	/// </summary>
	private static TrackReset? TrackResetFor(StationSelection selection, ConfiguratorStructure structure) {
		if (selection is null || !selection.IsTrack) {
			return null;
		}

		var overMeters = selection.TrackResetFromM;
		return overMeters is not { } overM
			? null
			: new TrackReset(overM, structure.ExternalAxis.Track.MaxLengthM, (int)structure.ExternalAxis.Track.LengthOf(structure.ExternalAxis.Track.Defaults));
	}

	/// <summary>
	/// The rotary axis accessory: the chosen variant, priced from its catalogue product,
	/// with its identity figures and the choices the flyout offers.
	/// </summary>
	private StationLine BuildRotary(
		StepDefinition step,
		OptionDefinition option,
		StepCopy stepCopy,
		OptionCopy optionCopy,
		StationSelection selection,
		ConfiguratorStructure structure,
		ConfiguratorContent content,
		PublishedCatalog catalog) {

		var rule   = structure.ExternalAxis.Rotary;
		var chosen = rule.Variant(selection.Rotary);
		// A null variant is reported as a missing declaration, which includes a selection that
		// names an unknown variant when the rule returns null for it.
		if (chosen is null) {
			ReportOnce("rotary-undeclared",
				"Configurator: the axis step offers a `composite: rotary` option but configurator.yaml "
				+ "declares no `external_axis.rotary.variants`, so no rotary line can be built.");
			return null!;
		}

		var copy = content.ExternalAxis;

		// The choices ride ON the line, so the flyout reads what the page
		// is speaking from rather than re-deriving it.
		var choices = rule.Variants.Select(v => {
			var (a, p, _) = PriceOf(v.Product, null, false, catalog, selection.Currency);
			// Every variant is priced for the flyout. The chosen one is matched by reference,
			// because it comes from the same rule.
			return new RotaryChoice(v.Key, NameOf(v), copy.RotaryVariant(v.Key).ParametersFor(rule.Parameters), a, p, ReferenceEquals(v, chosen));
		}).ToList();

		var product = Resolve(chosen.Product, step, catalog);
		var (amount, state, pricedIn) = PriceOf(chosen.Product, null, false, catalog, selection.Currency);

		// The chosen variant's identity figures, in the rule's order; a figure the content leaves
		// empty is not shown.
		var parameters    = copy.RotaryVariant(chosen.Key).Parameters;
		var identityRows  = rule.Identity
			.Select(key => (Key: key, Value: parameters.TryGetValue(key, out var value) ? value : ""))
			.Where(p => p.Value.Length > 0)
			.Select(p => new SpecRow(p.Key, p.Value, null, null) { Key = p.Key })
			.ToList();
		var directionList = identityRows.Select(r => r.Display).ToList();

		return new StationLine(
				StepKey: step.Key,
				OptionKey: option.Key,
				Kind: stepCopy.RailLabel,
				Title: NameOf(chosen),
				Subtitle: directionList.Count > 0 ? string.Join(" · ", directionList) : null,
				Lead: string.IsNullOrWhiteSpace(optionCopy.Lead) ? null : optionCopy.Lead,
				Amount: amount,
				PriceState: state,
				Product: product,
				Specs: [],
				Description: null,
				Resolution: null) {
				Identity = identityRows,
				RotaryChoices = choices,
				PriceProductId = chosen.Product,
				PricedInCurrencies = pricedIn,
				LeadTime = catalog.LeadTime(chosen.Product),
				HasImageSlot = false
			};

		// The variant's authored name, else its catalogue product's name, else its key.
		string NameOf(RotaryVariantRule v) {
			var authored = copy.RotaryVariant(v.Key).Name;
			return authored is { Length: > 0 } ? authored : catalog.Product(v.Product)?.Name ?? v.Key;
		}
	}
}
