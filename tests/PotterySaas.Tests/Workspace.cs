/*
 * Opens a workspace through the API and posts eight definitions, recording their ids so tests can
 * build product bodies that reference them.
 */
using System.Text.Json;

namespace PotterySaas.Tests;

/// <summary>A workspace's admin with one definition of each type (statuses Available and Sold).</summary>
public class Workspace
{
    public HttpClient Admin { get; }
    /// <summary>
    /// Keyed by definition type, except product statuses, which are keyed by name ("Available",
    /// "Sold").
    /// </summary>
    public Dictionary<string, string> Definitions { get; } = new();

    private Workspace(HttpClient admin)
    {
        Admin = admin;
    }

    public static async Task<Workspace> OpenAsync(ApiFactory api, string slug)
    {
        var workspace = new Workspace(await api.OpenWorkspaceAsync(slug));
        // These multipliers make a product's price 1.5 x 2 x 1 x 1.1 x 1 = 3.3 times its base
        // price, and the prefixes L, V and M feed the code pattern.
        foreach (var (type, name, multiplier, prefix) in new[]
                 {
                     ("Size", "Large", 1.5m, "L"), ("Type", "Vase", 2m, "V"), ("Method", "Wheel", 1m, "W"),
                     ("Material", "Stoneware", 1.1m, "S"), ("Creator", "Mina", 1m, "M"), ("Place", "Shelf", 1m, null),
                     ("ProductStatus", "Available", 1m, null), ("ProductStatus", "Sold", 1m, null)
                 })
        {
            var definition = await workspace.Admin.PostJsonAsync("/api/definitions",
                new { definitionType = type, name, priceMultiplier = multiplier, codePrefix = prefix });
            workspace.Definitions[type == "ProductStatus" ? name : type] = definition.Str("id");
        }
        return workspace;
    }

    /// <summary>
    /// status names a status definition, and a null basePrice is sent as JSON null.
    /// </summary>
    public object ProductBody(string name, decimal? basePrice, string status = "Available") => new
    {
        name,
        sizeDefinitionId = Definitions["Size"],
        typeDefinitionId = Definitions["Type"],
        methodDefinitionId = Definitions["Method"],
        materialDefinitionId = Definitions["Material"],
        creatorDefinitionId = Definitions["Creator"],
        placeDefinitionId = Definitions["Place"],
        statusDefinitionId = Definitions[status],
        heightCm = 20,
        basePrice
    };

    /// <summary>
    /// The default base of 1,000,000 gives 3,300,000 before rounding by the workspace's step.
    /// </summary>
    public Task<JsonElement> AddProductAsync(string name, decimal? basePrice = 1_000_000m, string status = "Available") =>
        Admin.PostJsonAsync("/api/products", ProductBody(name, basePrice, status));
}
