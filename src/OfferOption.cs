/*
 * Settable data for one offer option; every string starts empty rather than null, and Value is
 * what a group's DefaultValue is compared with.
 */
namespace PribeVio.Configurator;

public sealed class OfferOption
{
    public string Value { get; set; } = "";
    public string Name { get; set; } = "";
    public string Sub { get; set; } = "";
    public string Sku { get; set; } = "";
    public string CartLabel { get; set; } = "";
    public string LinePriceSku { get; set; } = "";
    public string Description { get; set; } = "";
    public string Image { get; set; } = "";
}
