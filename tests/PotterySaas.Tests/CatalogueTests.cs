/*
 * Tests definitions, products, images, uploads, export and tenant isolation. Each test works in
 * its own workspace, built by Workspace.OpenAsync with one definition of each type. The price and
 * code checks depend on the multipliers and prefixes that helper posts and on the settings each
 * test puts.
 */
using System.Net;
using System.Net.Http.Json;
using ClosedXML.Excel;

namespace PotterySaas.Tests;

[Collection("api")]
public class CatalogueTests
{
    private readonly ApiFactory _api;

    public CatalogueTests(ApiFactory api)
    {
        _api = api;
    }

    [Fact]
    public async Task Definitions_ListByTypeUpdateAndRefuseDeletingOneInUse()
    {
        var ws = await Workspace.OpenAsync(_api, "definitions");

        // The lowercase type is accepted, while "Glaze" on the next check is not a known type, so
        // that request is refused.
        var statuses = await ws.Admin.GetJsonAsync("/api/definitions?type=productstatus");
        Assert.Equal(["Available", "Sold"], statuses.EnumerateArray().Select(d => d.Str("name")));
        Assert.Equal(HttpStatusCode.BadRequest, (await ws.Admin.GetAsync("/api/definitions?type=Glaze")).StatusCode);

        var place = await ws.Admin.PutJsonAsync($"/api/definitions/{ws.Definitions["Place"]}",
            new { name = "Window", priceMultiplier = 1, codePrefix = "W" });
        Assert.Equal("Window", place.Str("name"));

        // The product uses the Size definition, so deleting it must fail, while an unused Size can
        // be deleted.
        await ws.AddProductAsync("Bowl");
        Assert.Equal(HttpStatusCode.BadRequest, (await ws.Admin.DeleteAsync($"/api/definitions/{ws.Definitions["Size"]}")).StatusCode);
        var unused = await ws.Admin.PostJsonAsync("/api/definitions", new { definitionType = "Size", name = "Tiny", priceMultiplier = 1 });
        Assert.Equal(HttpStatusCode.NoContent, (await ws.Admin.DeleteAsync($"/api/definitions/{unused.Str("id")}")).StatusCode);
    }

    [Fact]
    public async Task Products_GetPriceAndCodeFromSettings_FilterUpdateAndDelete()
    {
        var ws = await Workspace.OpenAsync(_api, "products");
        // Sets the pattern and rounding step before any product is added; the default base price
        // matters only for the product that has no base price of its own.
        await ws.Admin.PutJsonAsync("/api/tenantsettings",
            new { defaultBasePrice = 2_000_000, priceRoundingStep = 500_000, codePattern = "{SizePrefix}{TypePrefix}/{CreatorPrefix}{SequenceNumber}" });

        // 1,000,000 x 1.5 x 2 x 1 x 1.1 x 1 = 3,300,000, nearest 500,000: 3,500,000.
        var own = await ws.AddProductAsync("Blue vase");
        // With the pattern above, Size "L", Type "V", "/", Creator "M" and sequence 1 give
        // "LV/M1".
        Assert.Equal(("3500000", "LV/M1"), (own.Str("suggestedPrice"), own.Str("code")));
        // No base price: the workspace's default, 6,600,000 -> 6,500,000.
        var byDefault = await ws.AddProductAsync("Green vase", null, "Sold");
        // The definitions are the same, so only the sequence changes the code.
        Assert.Equal(("6500000", "LV/M2"), (byDefault.Str("suggestedPrice"), byDefault.Str("code")));

        Assert.Single((await ws.Admin.GetJsonAsync("/api/products?search=Blue")).EnumerateArray());
        Assert.Single((await ws.Admin.GetJsonAsync("/api/products?status=Sold")).EnumerateArray());
        // Both products sit in the Shelf place.
        Assert.Equal(2, (await ws.Admin.GetJsonAsync("/api/products?place=Shelf")).GetArrayLength());

        // This put leaves out defaultBasePrice, and the update below expects no suggested price,
        // so the default is expected to be cleared; Str turns the JSON null into "".
        await ws.Admin.PutJsonAsync("/api/tenantsettings", new { priceRoundingStep = 500_000, codePattern = "{SequenceNumber}" });
        var updated = await ws.Admin.PutJsonAsync($"/api/products/{byDefault.Str("id")}", ws.ProductBody("Green jar", null));
        // The status is back to Available because ProductBody defaults to it.
        Assert.Equal(("Green jar", "", "Available"), (updated.Str("name"), updated.Str("suggestedPrice"), updated.Str("status")));

        Assert.Equal(HttpStatusCode.NoContent, (await ws.Admin.DeleteAsync($"/api/products/{own.Str("id")}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await ws.Admin.GetAsync($"/api/products/{own.Str("id")}")).StatusCode);
    }

    [Fact]
    public async Task Images_AreStoredServedAndDeleted()
    {
        var ws = await Workspace.OpenAsync(_api, "images");
        var product = await ws.AddProductAsync("Cup");
        // The u8 literal gives the UTF-8 bytes of the text; the test expects these non-image bytes
        // to be accepted.
        var bytes = "photo-bytes"u8.ToArray();

        var image = await (await ws.Admin.PostAsync($"/api/products/{product.Str("id")}/images", Form(bytes, "Front"))).ReadJsonAsync();
        Assert.Contains("/uploads/images/", image.Str("url"));
        // AbsolutePath drops the scheme and host, so the anonymous test client fetches the file
        // from the in-memory server; the bytes must match exactly.
        Assert.Equal(bytes, await _api.CreateClient().GetByteArrayAsync(new Uri(image.Str("url")).AbsolutePath));
        // "Diagonal" is expected to be refused as an angle, while "Front" was accepted.
        Assert.Equal(HttpStatusCode.BadRequest, (await ws.Admin.PostAsync($"/api/products/{product.Str("id")}/images", Form(bytes, "Diagonal"))).StatusCode);

        Assert.Equal(HttpStatusCode.NoContent, (await ws.Admin.DeleteAsync($"/api/products/{product.Str("id")}/images/{image.Str("id")}")).StatusCode);
        Assert.Equal(0, (await ws.Admin.GetJsonAsync($"/api/products/{product.Str("id")}")).GetProperty("images").GetArrayLength());
    }

    [Fact]
    public async Task UploadUrl_LeadsToUploadDirect_WhichStoresTheFile()
    {
        var ws = await Workspace.OpenAsync(_api, "uploads");
        var target = await ws.Admin.PostJsonAsync("/api/products/upload-url", new { fileName = "a.png", contentType = "image/png" });

        // Posts the file to the path of the returned upload URL, with no angle field.
        var stored = await (await ws.Admin.PostAsync(new Uri(target.Str("uploadUrl")).AbsolutePath, Form("png"u8.ToArray()))).ReadJsonAsync();
        Assert.StartsWith("uploads/", stored.Str("storageKey"));
        Assert.Equal("png", await _api.CreateClient().GetStringAsync(new Uri(stored.Str("publicUrl")).AbsolutePath));
    }

    [Fact]
    public async Task Export_IsWorkbookWithHeaderAndRowPerProduct()
    {
        var ws = await Workspace.OpenAsync(_api, "export");
        var first = await ws.AddProductAsync("Plate");
        await ws.AddProductAsync("Mug");

        // The search filter also applies to the export: a header row plus the Plate row means the
        // last used row is 2.
        using var workbook = new XLWorkbook(await ws.Admin.GetStreamAsync("/api/products/export?search=Plate"));
        var sheet = workbook.Worksheet(1);
        Assert.Equal("Code", sheet.Cell(1, 1).GetString());
        Assert.Equal(first.Str("code"), sheet.Cell(2, 1).GetString());
        Assert.Equal(2, sheet.LastRowUsed()!.RowNumber());
    }

    [Fact]
    public async Task Workspace_SeesOnlyItsOwnProducts()
    {
        var a = await Workspace.OpenAsync(_api, "isolation-a");
        var b = await Workspace.OpenAsync(_api, "isolation-b");
        var product = await a.AddProductAsync("Secret pot");

        // Workspace b sees none of a's products and gets 404 for a's product id, while the super
        // admin's list includes it.
        Assert.Equal(0, (await b.Admin.GetJsonAsync("/api/products")).GetArrayLength());
        Assert.Equal(HttpStatusCode.NotFound, (await b.Admin.GetAsync($"/api/products/{product.Str("id")}")).StatusCode);
        Assert.Contains((await _api.SuperAdmin.GetJsonAsync("/api/products")).EnumerateArray(), p => p.Str("id") == product.Str("id"));
    }

    /// <summary>
    /// Builds a multipart body with the bytes as the "file" field named "photo.png", plus an
    /// "angle" field only when one is given.
    /// </summary>
    private static MultipartFormDataContent Form(byte[] bytes, string? angle = null)
    {
        var form = new MultipartFormDataContent { { new ByteArrayContent(bytes), "file", "photo.png" } };
        if (angle != null)
            form.Add(new StringContent(angle), "angle");
        return form;
    }
}
