/*
 * Exercises the cart, tax, coupon and checkout endpoints, each test on its own client from Site,
 * so cart and session state travel with that client's cookies. Lines reads the cart back as (id,
 * quantity) pairs, and CachedStock reads one product's StockAvailable from the listing, so tests
 * can compare state before and after a step. Most tests first request Listing or sign in as a
 * customer before touching the cart. The tax, coupon and checkout tests rely on calls made in
 * order on one client: add to the cart, quote tax, apply a coupon, then check out.
 */
using System.Text.Json;
using Xunit;

namespace Shopping.Tests;

public class CartTests
{
    /// <summary>
    /// GetCartDetails answers a JSON string instead of an array when the cart is empty, so that
    /// case maps to an empty list; the line fields are read as "productID" and "Quantity", with
    /// differing case.
    /// </summary>
    private static async Task<List<(long Id, int Quantity)>> Lines(HttpClient client)
    {
        var cart = await client.Json("Product/GetCartDetails");
        return cart.ValueKind == JsonValueKind.String ? new() :
            cart.EnumerateArray().Select(l => (l.GetProperty("productID").GetInt64(), l.GetProperty("Quantity").GetInt32())).ToList();
    }

    /// <summary>
    /// Single throws unless exactly one listed product has the id, so the product must appear in
    /// the listing.
    /// </summary>
    private static async Task<int> CachedStock(HttpClient client, long id) =>
        (await client.Json("Home/GetProducts")).EnumerateArray().Single(p => p.GetProperty("ProductId").GetInt64() == id).GetProperty("StockAvailable").GetInt32();

    [Fact]
    public async Task AddProductsToCartAndItsRefusals()
    {
        var client = Site.Visitor();
        // Requesting Listing first gives the client its visitor session before the cart is
        // touched.
        await client.GetAsync("Listing");
        Assert.Equal("ADDED_SUCCESSFULLY", (await client.AddToCart("[{\"ProductId\":1001,\"Quantity\":2,\"From\":\"add\"},{\"ProductId\":1008,\"Quantity\":1,\"From\":\"add\"}]")).GetString());
        Assert.Equal(new[] { (1001L, 2), (1008L, 1) }, (await Lines(client)).OrderBy(l => l.Id));
        // Each refusal must leave the cart as it was: 1006 is refused with PRODUCTMEMBER_ONLY, 4
        // of 1008 with OUTOF_QUANTITY, and an empty body with NO_DATA_FOUND; the second Lines
        // check proves the two lines are unchanged.
        Assert.Equal("PRODUCTMEMBER_ONLY", (await client.AddToCart("[{\"ProductId\":1006,\"Quantity\":1,\"From\":\"add\"}]")).GetString());
        Assert.Equal("OUTOF_QUANTITY", (await client.AddToCart("[{\"ProductId\":1008,\"Quantity\":4,\"From\":\"add\"}]")).GetString());
        Assert.Equal("NO_DATA_FOUND", (await client.AddToCart("")).GetString());
        Assert.Equal(new[] { (1001L, 2), (1008L, 1) }, (await Lines(client)).OrderBy(l => l.Id));
    }

    [Fact]
    public async Task CartDetailsAndTheProductPageQuantity()
    {
        var client = Site.Visitor();
        await client.GetAsync("Listing");
        // An empty cart answers the NO_DETAILS_FOUND string rather than an empty array.
        Assert.Equal("NO_DETAILS_FOUND", (await client.Json("Product/GetCartDetails")).GetString());
        await client.AddToCart("[{\"ProductId\":1002,\"Quantity\":3,\"From\":\"add\"}]");
        var line = (await client.Json("Product/GetCartDetails"))[0];
        Assert.Equal("Diabetes Patient Guide", line.GetProperty("product").GetProperty("ProductName").GetString());
        // The product page prefills its quantity box from the cart line, here 3 instead of the 1
        // shown when the product is not in the cart.
        Assert.Contains("id=\"quantity\" type=\"number\" value=\"3\"", await client.GetStringAsync("Product/ViewProduct/1002"));
    }

    [Fact]
    public async Task VisitorsCartBecomesTheCustomersOnSignIn()
    {
        var client = Site.Visitor();
        await client.GetAsync("Listing");
        await client.AddToCart("[{\"ProductId\":1004,\"Quantity\":2,\"From\":\"add\"}]");
        // After this request the session belongs to the customer, and the line added as a visitor
        // must now be on that customer's cart.
        await client.GetAsync("Listing?ct=" + await Site.Ct("carol"));
        Assert.Equal("000400", (await client.Json("Product/GetSessionInfo"))[0].GetProperty("CustomerId").GetString());
        Assert.Contains((1004L, 2), await Lines(client));

        // A separate sign-in of the same customer still sees the line, so the cart is stored with
        // the customer and not only in the first client's session.
        var anotherVisit = await Site.Customer("carol");
        Assert.Contains((1004L, 2), await Lines(anotherVisit));
    }

    [Fact]
    public async Task LookupLists()
    {
        var client = Site.Visitor();
        Assert.Contains((await client.Json("Order/GetShipViaCodes")).EnumerateArray(), s => s.GetProperty("Code").GetString() == "UPS-G");
        Assert.Contains((await client.Json("Order/GetCountries")).EnumerateArray(), c => c.GetProperty("Code").GetString() == "CAN");
        Assert.Equal("ON", (await client.Json("Order/GetStates?countrycode=CAN"))[0].GetProperty("Code").GetString());
        Assert.Equal(0, (await client.Json("Order/GetStates?countrycode=XX")).GetArrayLength());
    }

    [Fact]
    public async Task TaxShippingAndCouponsOfTheCart()
    {
        var client = await Site.Customer("dave");  // not a member, ships to CA (7.25%)
        await client.AddToCart("[{\"ProductId\":1003,\"Quantity\":2,\"From\":\"add\",\"shipviacode\":\"UPS-2\"},{\"ProductId\":1001,\"Quantity\":1,\"From\":\"add\"}]");
        // Reads the customer's cart records straight from the data service, so the ship-via code
        // sent with the first line can be checked on every stored line.
        var standInCart = await client.Json("http://127.0.0.1:5055/data/carts/000500");
        Assert.All(standInCart.EnumerateArray(), l => Assert.Equal("UPS-2", l.GetProperty("shipViaCode").GetString()));
        var tax = await client.Json("Order/GetTax?ShippingId=UPS-2");
        // Tax is 7.25% of the 145 subtotal only, not of the 18 shipping: 145 × 0.0725 = 10.5125,
        // rounded to 10.51.
        Assert.Equal(145m, tax.GetProperty("SubTotal").GetDecimal());
        Assert.Equal(18m, tax.GetProperty("Shipping").GetDecimal());
        Assert.Equal(10.51m, tax.GetProperty("Tax").GetDecimal());

        // The coupon takes 10% of the subtotal, 14.50, and the next quote taxes the reduced
        // amount: (145 − 14.5) × 0.0725 = 9.46125, rounded to 9.46.
        var applied = await client.Json("Order/ApplyCouponforOrder?Coupon=SAVE10&actionstring=apply");
        Assert.True(applied.GetProperty("Success").GetBoolean());
        Assert.Equal(14.5m, applied.GetProperty("Resource").GetProperty("Discount").GetDecimal());
        Assert.Equal(9.46m, (await client.Json("Order/GetTax?ShippingId=UPS-2")).GetProperty("Tax").GetDecimal());
        var removed = await client.Json("Order/ApplyCouponforOrder?Coupon=SAVE10&actionstring=remove");
        Assert.Equal("Coupon removed successfully.", removed.GetProperty("Message").GetString());
        Assert.Equal(0, removed.GetProperty("Resource").GetProperty("Coupons").GetArrayLength());
        // Removing leaves no coupons on the order, and an unknown code answers a message instead
        // of applying.
        Assert.Equal("Coupon not found", (await client.Json("Order/ApplyCouponforOrder?Coupon=NOPE&actionstring=apply")).GetProperty("Message").GetString());
    }

    [Fact]
    public async Task CheckoutPlacesTheOrderEmptiesTheCartAndLowersTheCachedStock()
    {
        var client = await Site.Customer("frank");  // not a member: list prices
        // Before any order the session holds no order details, and checking out an empty cart is
        // refused with a message.
        Assert.Equal("NO_DETAILS_FOUND", (await client.Json("Order/GetOrderdeatils")).GetString());
        Assert.Equal("No products found. Please try again!", (await client.Checkout(13, "4242")).GetProperty("Message").GetString());

        // Stock is read from the cached listing before ordering so the drop can be measured
        // afterwards.
        int stock1002 = await CachedStock(client, 1002), stock1004 = await CachedStock(client, 1004);
        await client.AddToCart("[{\"ProductId\":1002,\"Quantity\":2,\"From\":\"add\"},{\"ProductId\":1004,\"Quantity\":1,\"From\":\"add\"}]");
        // Checkout uses the coupon and the tax quote made on this client, so these calls must come
        // before it.
        await client.Json("Order/ApplyCouponforOrder?Coupon=SAVE10&actionstring=apply");
        await client.Json("Order/GetTax?ShippingId=UPS-G");
        var placed = await client.Checkout(13, "4242");
        Assert.True(placed.GetProperty("Success").GetBoolean());
        var lines = placed.GetProperty("Resource").GetProperty("Products").EnumerateArray().ToList();
        // List prices give 2 × 40 + 120 = 200; the coupon takes 20, leaving 180, and the quoted
        // shipping and tax bring the total to 189.50.
        Assert.Equal(new[] { 40m, 120m }, lines.Select(l => l.GetProperty("UnitPrice").GetDecimal()));
        Assert.Equal(20m, placed.GetProperty("Resource").GetProperty("Discount").GetDecimal());
        Assert.Equal(189.5m, placed.GetProperty("Resource").GetProperty("Total").GetDecimal());
        // A placed order empties the cart and lowers the cached stock by exactly the ordered
        // quantities.
        Assert.Empty(await Lines(client));
        Assert.Equal(stock1002 - 2, await CachedStock(client, 1002));
        Assert.Equal(stock1004 - 1, await CachedStock(client, 1004));
        // This request must leave the cached stock where checkout left it.
        await client.GetAsync("Home/UpdateProductQuantities?Products[0].ProductID=1002&Products[0].Quantity=1");
        Assert.Equal(stock1002 - 2, await CachedStock(client, 1002));
        // The session's order details now hold the order just placed.
        var details = await client.Json("Order/GetOrderdeatils");
        Assert.Equal(placed.GetProperty("Resource").GetProperty("OrderNumber").GetString(), details.GetProperty("OrderNumber").GetString());

        await client.AddToCart("[{\"ProductId\":1001,\"Quantity\":1,\"From\":\"add\"}]");
        // Checkout also accepts full card details as a JSON object in place of the short value
        // used above; the new order holds only the one line added since, so its subtotal is that
        // product's 25.
        var newCard = await client.Checkout(13, "{\"CreditCardNumber\":\"4111111111111111\",\"CreditCardType\":\"VISA\",\"NameOnCard\":\"Frank Black\",\"ExpirationMonth\":5,\"ExpirationYear\":2031,\"Cvv2\":\"123\"}");
        Assert.True(newCard.GetProperty("Success").GetBoolean());
        Assert.Equal(25m, newCard.GetProperty("Resource").GetProperty("SubTotal").GetDecimal());
    }
}
