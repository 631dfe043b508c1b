/*
 * Unit tests for the catalogue layer, each building its own inputs rather than reading the shipped
 * content. PublishedCatalog is checked over an in-memory catalogue and pricing document.
 * CatalogService is checked reading YAML from a temporary directory, where its cached result
 * outlives a later edit until ClearCache. ConfiguratorContent is checked for matching feature
 * notes and sorting orphan keys against products, and AddonCopy for listing the strings an offer
 * needs but lacks.
 */
using Microsoft.Extensions.Logging.Abstractions;
using PribeVio.Configurator.Catalog;

namespace PribeVio.Configurator.Tests;

/// <summary>The published catalogue, the service that reads it, and the copy's clauses against it.</summary>
public class CatalogTests
{
    [Fact]
    public void Lookups_join_the_catalogue_and_the_pricing_by_id()
    {
        // The catalogue is marked untranslated, which the test expects to surface as
        // IsFallbackCopy. Product "b" exists only in the pricing document.
        var catalog = new PublishedCatalog(
            new CatalogDocument { Translated = false, Products = [new CatalogProduct { Id = "a", Role = "cobot" }] },
            new PricingDocument
            {
                Products =
                [
                    new PricingProduct
                    {
                        // Min is above Max here; the lead-time lookup for "a" is expected to read
                        // as absent rather than return the inverted range.
                        Id = "a", LeadTimeDays = new LeadTimeRange { Min = 9, Max = 3 },
                        Net = new() { ["eur"] = new PublishedPrice { Amount = "10.5" } },
                    },
                    new PricingProduct { Id = "b", LeadTimeDays = new LeadTimeRange { Min = 5, Max = 10 } },
                ],
            });

        Assert.Null(catalog.Product(null));
        // Product ids are matched exactly: "A" does not find "a".
        Assert.Null(catalog.Product("A"));
        Assert.Equal("cobot", catalog.Product("a")!.Role);
        Assert.Equal(10.5m, catalog.Price("a", "EUR")!.Net);
        // A currency the product has no entry for gives null, not zero or a converted figure.
        Assert.Null(catalog.Price("a", "PLN"));
        Assert.Null(catalog.LeadTime("a"));
        // "b" has no catalogue product, yet its lead time is found, so pricing lookups do not
        // depend on the catalogue side.
        Assert.Equal(10, catalog.LeadTime("b")!.Max);
        Assert.True(catalog.IsFallbackCopy);
        Assert.False(catalog.IsEmpty);
        Assert.True(PublishedCatalog.Empty.IsEmpty);
    }

    [Fact]
    public void A_file_of_another_contract_is_dropped_whole_and_a_malformed_one_reads_as_absent()
    {
        // The service is rooted here and reads its files from the "generated" subfolder:
        // catalog.<language>.yaml and pricing.yaml.
        var root = Directory.CreateTempSubdirectory("catalog-").FullName;
        var generated = Directory.CreateDirectory(Path.Combine(root, "generated")).FullName;
        // Contract 2 in the catalogue against contract 1 in pricing: the whole catalogue file is
        // expected to be dropped while its prices are still read.
        File.WriteAllText(Path.Combine(generated, "catalog.en.yaml"), "contract: 2\nproducts:\n  - { id: a, role: cobot, name: A }\n");
        File.WriteAllText(Path.Combine(generated, "pricing.yaml"), "contract: 1\nproducts:\n  - { id: a, net: { EUR: { amount: \"10\" } } }\n");
        var service = new CatalogService(root, NullLogger<CatalogService>.Instance);

        var en = service.Get("en");
        Assert.Null(en.Product("a"));
        Assert.Equal(10m, en.Price("a", "EUR")!.Net);

        // Truncated YAML. The next Get still returns 10 because the earlier result is cached, and
        // only after ClearCache do the broken pricing and the contract-2 catalogue leave an empty
        // catalogue.
        File.WriteAllText(Path.Combine(generated, "pricing.yaml"), "contract: 1\nproducts: [ {\n");
        Assert.Equal(10m, service.Get("en").Price("a", "EUR")!.Net);
        service.ClearCache();
        Assert.True(service.Get("en").IsEmpty);
    }

    [Fact]
    public void Clauses_match_features_by_family_then_role_and_orphans_are_named()
    {
        // Notes are keyed by family or role, then by feature key or feature name. KnownOrphanNotes
        // declares "group/key" entries allowed to match nothing.
        var content = new ConfiguratorContent
        {
            FeatureNotes = new()
            {
                ["MIG"] = new() { ["duty_cycle"] = "family key", ["Gone"] = "orphan" },
                ["welding_machine"] = new() { ["duty_cycle"] = "role key" },
                ["cobot"] = new() { ["Reach"] = "role name", ["old"] = "declared orphan" },
            },
            KnownOrphanNotes = new() { ["cobot/old"] = "retired", ["welding_machine/duty_cycle"] = "stale" },
        };
        CatalogProduct[] products =
        [
            new() { Family = "MIG", Role = "welding_machine", Features = [new() { Key = "duty_cycle", Name = "Duty cycle" }] },
            new() { Family = "Weldarm", Role = "cobot", Features = [new() { Key = "reach", Name = "Reach" }] },
        ];

        // MIG and welding_machine both carry duty_cycle; the family's note wins.
        Assert.Equal("family key", content.FeatureNote("MIG", "welding_machine", "Duty cycle", "duty_cycle"));
        // Weldarm has no notes, so the role is tried, and "Reach" matches the feature's name
        // although its key is "reach".
        Assert.Equal("role name", content.FeatureNote("Weldarm", "cobot", "Reach", "reach"));
        // No family or role match gives an empty string, not null.
        Assert.Equal("", content.FeatureNote("TIG", "torch", "Duty cycle", "duty_cycle"));
        // MIG/Gone and cobot/old match no feature of a product in their family or role;
        // welding_machine/duty_cycle matches the MIG product, so it is not an orphan.
        Assert.Equal(["MIG/Gone", "cobot/old"], content.OrphanNoteKeys(products));
        // The declared cobot/old is subtracted, leaving only the undeclared MIG/Gone.
        Assert.Equal(["MIG/Gone"], content.UndeclaredOrphanNoteKeys(products));
        // A declaration is stale when its note does match a feature: welding_machine/duty_cycle is
        // declared, but is no orphan.
        Assert.Equal(["welding_machine/duty_cycle"], content.StaleOrphanDeclarations(products));
    }

    [Fact]
    public void The_addon_copy_names_the_strings_an_offer_of_its_shape_lacks()
    {
        // Only the "month" unit and the billed format are filled.
        var addon = new AddonCopy { Per = new() { ["month"] = "/ month" }, Billed = "Billed {0} every {1} months" };

        Assert.Empty(addon.Missing("month", 3, null));
        // With "week" and a non-null third argument, this copy lacks both the per-week unit and
        // the string reported as "prepaid".
        Assert.Equal(["per.week", "prepaid"], addon.Missing("week", 3, 12));
        // Removing Billed alone makes "billed" the one missing string for the same monthly shape.
        Assert.Equal(["billed"], new AddonCopy { Per = addon.Per }.Missing("month", 3, null));
    }
}
