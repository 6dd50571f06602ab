/*
 * Tests customers and invoices: lookup by phone, duplicate phones, selling products, cancelling
 * only once, and refusing products that aren't available. Product states are checked through the
 * dashboard summary that CountsAsync reads.
 */
using System.Net;
using System.Net.Http.Json;

namespace PotterySaas.Tests;

[Collection("api")]
public class SalesTests
{
    private readonly ApiFactory _api;

    public SalesTests(ApiFactory api)
    {
        _api = api;
    }

    [Fact]
    public async Task Customers_AreFoundByPhone_AndATakenPhoneIsRefused()
    {
        var ws = await Workspace.OpenAsync(_api, "customers");
        // No customer exists yet, so the lookup must return 404.
        Assert.Equal(HttpStatusCode.NotFound, (await ws.Admin.GetAsync("/api/customers/by-phone?phone=0935")).StatusCode);

        // The phone is sent padded; the lookup by "0935" expects it stored trimmed, and a second
        // customer with that phone is refused.
        await ws.Admin.PostJsonAsync("/api/customers", new { name = "Sara", phoneNumber = " 0935 " });
        Assert.Equal("Sara", (await ws.Admin.GetJsonAsync("/api/customers/by-phone?phone=0935")).Str("name"));
        Assert.Equal(HttpStatusCode.BadRequest, (await ws.Admin.PostAsJsonAsync("/api/customers", new { name = "Sam", phoneNumber = "0935" })).StatusCode);
    }

    [Fact]
    public async Task Invoice_SellsProducts_AndCancelMakesThemAvailableOnce()
    {
        var ws = await Workspace.OpenAsync(_api, "invoices");
        var first = await ws.AddProductAsync("Vase one");
        var second = await ws.AddProductAsync("Vase two");
        var items = new[] { new { productId = first.Str("id"), price = 3_500_000 }, new { productId = second.Str("id"), price = 3_000_000 } };

        // The same product twice in one invoice must be refused.
        var twice = new[] { items[0], items[0] };
        Assert.Equal(HttpStatusCode.BadRequest, (await ws.Admin.PostAsJsonAsync("/api/invoices", new { customerPhone = "0936", customerName = "Reza", items = twice })).StatusCode);
        // The invoice names a new phone, and the test expects a customer to be created for it,
        // matching the invoice's customerId.
        var invoice = await ws.Admin.PostJsonAsync("/api/invoices", new { customerPhone = "0936", customerName = "Reza", items });
        // The total is the sum of the item prices: 3,500,000 + 3,000,000 = 6,500,000.
        Assert.Equal(("6500000", "Active", "Reza"), (invoice.Str("totalPrice"), invoice.Str("status"), invoice.Str("customerName")));
        Assert.Equal((await ws.Admin.GetJsonAsync("/api/customers/by-phone?phone=0936")).Str("id"), invoice.Str("customerId"));
        // Both products are now Sold: one status, two products, none available.
        Assert.Equal(("Sold", 2, 0), await CountsAsync(ws));
        Assert.Equal(invoice.Str("createdByUserId"), (await ws.Admin.GetJsonAsync($"/api/invoices/{invoice.Str("id")}")).Str("createdByUserId"));
        Assert.Equal(2, (await ws.Admin.GetJsonAsync("/api/invoices")).EnumerateArray().Single().GetProperty("itemCount").GetInt32());

        // A new invoice with the same items, now sold, must be refused, and a sold product can't
        // be deleted.
        Assert.Equal(HttpStatusCode.BadRequest, (await ws.Admin.PostAsJsonAsync("/api/invoices", new { customerPhone = "0936", items })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await ws.Admin.DeleteAsync($"/api/products/{first.Str("id")}")).StatusCode);

        var canceled = await (await ws.Admin.PostAsync($"/api/invoices/{invoice.Str("id")}/cancel", null)).ReadJsonAsync();
        // The same admin created and canceled the invoice, so both user ids match.
        Assert.Equal(("Canceled", invoice.Str("createdByUserId")), (canceled.Str("status"), canceled.Str("canceledByUserId")));
        // Cancelling returns both products to Available.
        Assert.Equal(("Available", 2, 2), await CountsAsync(ws));
        // A second cancel of the same invoice must fail, so the products are released only once.
        Assert.Equal(HttpStatusCode.BadRequest, (await ws.Admin.PostAsync($"/api/invoices/{invoice.Str("id")}/cancel", null)).StatusCode);
    }

    [Fact]
    public async Task Invoice_RefusesAProductThatIsNotAvailable()
    {
        var ws = await Workspace.OpenAsync(_api, "not-available");
        // The product is created already Sold, so the invoice must fail with a message containing
        // "not available".
        var sold = await ws.AddProductAsync("Old vase", status: "Sold");

        var response = await ws.Admin.PostAsJsonAsync("/api/invoices",
            new { customerPhone = "0937", customerName = "Nima", items = new[] { new { productId = sold.Str("id"), price = 1 } } });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("not available", await response.Content.ReadAsStringAsync());
    }

    /// <summary>The dashboard's only status, the product total and the Available count of the creator.</summary>
    private static async Task<(string, int, int)> CountsAsync(Workspace ws)
    {
        var summary = await ws.Admin.GetJsonAsync("/api/dashboard");
        var available = summary.GetProperty("availableByCreator").EnumerateArray().Select(c => c.GetProperty("count").GetInt32()).Sum();
        // Single throws unless all products share one status, and the available counts are summed
        // over all creators.
        return (summary.GetProperty("statusCounts").EnumerateArray().Single().Str("status"), summary.GetProperty("totalProducts").GetInt32(), available);
    }
}
