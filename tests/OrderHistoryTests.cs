/*
 * Places three orders once for one member customer, then checks order history, search, re-order,
 * invoices, digital downloads and print composition against them. PlacedOrders is an xUnit class
 * fixture, so its constructor runs once and every test in OrderHistoryTests shares its client,
 * session and order numbers. Tests that add to the cart or use up downloads therefore change what
 * later tests in the class see. The orders must be placed in this order because the history is
 * checked newest first.
 */
using System.Text.Json;
using Xunit;

namespace Shopping.Tests;

/// <summary>Erin (a member) places three orders; the digital one (Coding Handbook, file 501) last.</summary>
public class PlacedOrders
{
    public HttpClient Client { get; }
    /// <summary>
    /// Order numbers of the three placed orders, used by the tests to look each one up.
    /// </summary>
    public string Discontinued, ShortStock, Digital;

    public PlacedOrders()
    {
        // Fixture constructors cannot be async, so every call blocks with
        // GetAwaiter().GetResult().
        Client = Site.Customer("erin").GetAwaiter().GetResult();
        Client.Json("Home/GetProducts").GetAwaiter().GetResult();  // the listing's cache, whose stock orders lower
        Discontinued = Place("[{\"ProductId\":1009,\"Quantity\":1,\"From\":\"add\"},{\"ProductId\":1002,\"Quantity\":1,\"From\":\"add\"}]");
        ShortStock = Place("[{\"ProductId\":1008,\"Quantity\":2,\"From\":\"add\"}]");
        Digital = Place("[{\"ProductId\":1001,\"Quantity\":1,\"From\":\"add\"},{\"ProductId\":1005,\"Quantity\":1,\"From\":\"add\"}]");
    }

    /// <summary>
    /// Adds the lines, quotes tax and checks out on the shared client, returning the new order
    /// number; checkout empties the cart, so each order holds only its own lines.
    /// </summary>
    private string Place(string items)
    {
        Client.AddToCart(items).GetAwaiter().GetResult();
        Client.Json("Order/GetTax?ShippingId=UPS-G").GetAwaiter().GetResult();
        return Client.Checkout(12, "4242").GetAwaiter().GetResult().GetProperty("Resource").GetProperty("OrderNumber").GetString();
    }
}

public class OrderHistoryTests : IClassFixture<PlacedOrders>
{
    private readonly PlacedOrders orders;
    private HttpClient Client => orders.Client;

    public OrderHistoryTests(PlacedOrders orders)
    {
        this.orders = orders;
    }

    private static List<string> Numbers(JsonElement list) => list.EnumerateArray().Select(o => o.GetProperty("OrderNumber").GetString()).ToList();

    [Fact]
    public async Task HistoryListsTheCustomersOrdersNewestFirst()
    {
        var history = await Client.Json("Order/GetOrderHistory?pageno=1&pagesize=10");
        // The order placed last comes first.
        Assert.Equal(new[] { orders.Digital, orders.ShortStock, orders.Discontinued }, Numbers(history));
        Assert.All(history.EnumerateArray().SelectMany(o => o.GetProperty("Products").EnumerateArray()), p => Assert.False(string.IsNullOrEmpty(p.GetProperty("ProductName").GetString())));
        // history[2] is the oldest order, the one holding discontinued product 1009.
        var leaflet = history[2].GetProperty("Products").EnumerateArray().First(p => p.GetProperty("ProductID").GetInt64() == 1009);
        Assert.True(leaflet.GetProperty("Discontinued").GetBoolean());
        Assert.Equal("/Content/images/1009.jpg", leaflet.GetProperty("ProductImage").GetString());
        // Page 2 with size 1 is the second newest order.
        Assert.Equal(new[] { orders.ShortStock }, Numbers(await Client.Json("Order/GetOrderHistory?pageno=2&pagesize=1")));
        // Without a customer the history answers an empty body.
        Assert.Equal("", await Site.Visitor().GetStringAsync("Order/GetOrderHistory?pageno=1&pagesize=10"));
    }

    [Fact]
    public async Task SearchByNumberAndByDates()
    {
        Assert.Equal(new[] { orders.ShortStock }, Numbers(await Client.Json($"Order/GetSearchedOrderHistoryDetails?searchWord={orders.ShortStock}&searchType=OrderNo&pageno=1&pagesize=10")));
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        // All three fixture orders were placed today, so a range of today alone finds all three,
        // while a range in a past year finds none.
        Assert.Equal(3, (await Client.Json($"Order/GetSearchedOrderHistoryDetailsByDates?startDate={today}&endDate={today}&pageno=1&pagesize=10")).GetArrayLength());
        Assert.Equal(0, (await Client.Json("Order/GetSearchedOrderHistoryDetailsByDates?startDate=2020-01-01&endDate=2020-12-31&pageno=1&pagesize=10")).GetArrayLength());
    }

    [Fact]
    public async Task ReOrderPutsAvailableProductsBackOnTheCart()
    {
        // Every line of the digital order is available, so all are added back to the shared cart.
        Assert.Equal("ALL_ADDED_SUCCESSFULLY", (await Client.Json($"Order/OrderReOrder?ordernumber={orders.Digital}&pageno=1&pagesize=10")).GetString());
        var cart = (await Client.Json("Product/GetCartDetails")).EnumerateArray().Select(l => l.GetProperty("productID").GetInt64()).ToList();
        Assert.Contains(1001L, cart);
        Assert.Contains(1005L, cart);
        // The order holding discontinued 1009 gives SOME_PRODUCTS_DISCONTINUED, and the order
        // whose only line is 1008 gives ALL_PRODUCTS_STOCK_LOW.
        Assert.Equal("SOME_PRODUCTS_DISCONTINUED", (await Client.Json($"Order/OrderReOrder?ordernumber={orders.Discontinued}&pageno=1&pagesize=10")).GetString());
        Assert.Equal("ALL_PRODUCTS_STOCK_LOW", (await Client.Json($"Order/OrderReOrder?ordernumber={orders.ShortStock}&pageno=1&pagesize=10")).GetString());
    }

    [Fact]
    public async Task InvoiceByNumberAndDate()
    {
        var invoice = await Client.Json($"Order/GetOrderInvoiceByOrNo?ordernumber={orders.Digital}&orderdate={DateTime.Now:yyyy-MM-dd}");
        Assert.Equal(2, invoice.GetProperty("Products").GetArrayLength());
        Assert.Equal(84m, invoice.GetProperty("SubTotal").GetDecimal());
        // Without a matching order the invoice answers NO_DETAILS_FOUND.
        Assert.Equal("NO_DETAILS_FOUND", (await Client.Json("Order/GetOrderInvoiceByOrNo?ordernumber=1")).GetString());
    }

    [Fact]
    public async Task DigitalFilesDownloadWhileDownloadsRemain()
    {
        // Only the digital order carries a downloadable file, so exactly one link is expected.
        var file = (await Client.Json("Order/GetOrderedECDFileLinks")).EnumerateArray().Single();
        Assert.Equal(501, file.GetProperty("FileId").GetInt64());
        Assert.Equal("/Content/images/1005.jpg", file.GetProperty("ProductImage").GetString());
        // Each download is armed by DownloadAttachment and then served by Order/Download, so the
        // two calls must alternate.
        string attachment = $"Order/DownloadAttachment?filename=handbook.pdf&prodid=1005&fileid=501&ordernumber={orders.Digital}&orderlinenumber=2";
        for (int i = 0; i < file.GetProperty("DownloadsAllowed").GetInt32(); i++)
        {
            Assert.Equal("Success", (await Client.Json(attachment)).GetString());
            var download = await Client.GetAsync("Order/Download");
            Assert.Equal("handbook.pdf", download.Content.Headers.ContentDisposition.FileName.Trim('"'));
            Assert.StartsWith("Coding Handbook 2026", await download.Content.ReadAsStringAsync());
        }
        // Once the allowed downloads are used up the same request fails, as does a request for a
        // file not in the customer's orders.
        Assert.Equal("Failed to get file!", (await Client.Json(attachment)).GetString());
        Assert.Equal("Failed to get file!", (await Client.Json("Order/DownloadAttachment?filename=x&prodid=1007&fileid=502&ordernumber=1&orderlinenumber=1")).GetString());

        // The increment acts on the order held in the session, the last one placed: afterwards its
        // file line shows one download used and one left.
        Assert.Equal("Success", (await Client.Json("Order/IncreaseECDCounterinOrderSession?fileid=501")).GetString());
        var line = (await Client.Json("Order/GetOrderdeatils")).GetProperty("Products").EnumerateArray().Single(p => p.GetProperty("ECDFileId").GetInt64() == 501);
        Assert.Equal(1, line.GetProperty("ECDDownloadsCount").GetInt32());
        Assert.Equal(1, line.GetProperty("ECDDownloadsRemaining").GetInt32());
    }

    [Fact]
    public async Task PrintCompositionFieldsPreviewAndPages()
    {
        var fields = await Client.Json("Order/ProductComposeFileds?Group=Posters&TemplateName=FluSeason");
        Assert.Equal("PracticeName", fields[0].GetProperty("Name").GetString());
        Assert.Equal("No Codes Received", (await Client.Json("Order/ProductComposeFileds?Group=Posters&TemplateName=Nope")).GetString());
        // The preview URL opens for a fresh visitor and returns a PNG, so it needs no session.
        string preview = (await Client.Json("Order/PreviewUrl?GroupName=Posters&TemplateName=FluSeason&ComposeData=%7B%7D&PageNumber=1")).GetString();
        var image = await Site.Visitor().GetAsync(preview);
        Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
        // The composition id is the second-to-last path segment and the page number the last, so
        // the page 2 URL is the preview URL with its trailing 1 replaced by 2.
        string id = preview.Split('/')[^2];
        Assert.Equal(preview[..^1] + "2", (await Client.Json($"Order/GetPageURL?CompositionID={id}&PageOrChunkNumber=2")).GetString());
    }
}
