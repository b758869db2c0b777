/*
 * xUnit tests that drive the shop site over HTTP through the Site helper and check sign-in and
 * account features end to end. They cover the login page and its error, sign-in on other pages by
 * a ct query value, and refusal of company records and unknown tokens. They also cover logout
 * ending the token, reading and adding addresses and cards, and signed-in reviews and favourites.
 * Each test makes its own client, and Product/GetSessionInfo is the probe: the JSON string error
 * means no session, while an array whose first element holds the customer's fields means someone
 * is signed in.
 */
using System.Text.Json;
using Xunit;

namespace Shopping.Tests;

public class AccountTests
{
    [Fact]
    public async Task SignInThroughTheLoginPageSignsTheCustomerIn()
    {
        var client = Site.Visitor();
        // Before any sign-in, the probe must answer the plain string error, not an array.
        Assert.Equal("error", (await client.Json("Product/GetSessionInfo")).GetString());
        var wrong = await Site.SignIn(client, "bob", "nope");
        Assert.Contains("Wrong user name or password.", await wrong.Content.ReadAsStringAsync());
        var back = await Site.SignIn(client, "bob", "bob-pass");
        // A correct password must end on a page whose address carries a ct query value, showing
        // that sign-in came back to the site with a token.
        Assert.Contains("ct=", back.RequestMessage.RequestUri.Query);
        var info = (await client.Json("Product/GetSessionInfo"))[0];
        Assert.Equal("000200", info.GetProperty("CustomerId").GetString());
        Assert.Equal("Bob Jones", info.GetProperty("CustomerName").GetString());
        Assert.Equal("bob@example.org", info.GetProperty("Email").GetString());
        // IsMember comes back as the string 0 or 1, not as a JSON boolean.
        Assert.Equal("0", info.GetProperty("IsMember").GetString());
        // A new client with redirects turned off is used so that the Location header of the logoff
        // response can be read. That header must point to the sign-in service's login page with a
        // vi value.
        var afterLogoff = await Site.Visitor(followRedirects: false).GetAsync("Login/Index?ctl=logoff");
        Assert.StartsWith("http://127.0.0.1:5055/sso/login?vi=", afterLogoff.Headers.Location.OriginalString);
    }

    [Theory]
    [InlineData("Home/Home"), InlineData("Product/ViewProduct/1001")]
    public async Task OtherPagesSignInWithCt(string page)
    {
        var client = Site.Visitor();
        // Any page given a ct value signs the client in, and the theory runs this for the home
        // page and for a product page. In both cases the customer signed in must be a member.
        await client.GetAsync(page + "?ct=" + await Site.Ct("ann"));
        Assert.Equal("1", (await client.Json("Product/GetSessionInfo"))[0].GetProperty("IsMember").GetString());
    }

    [Fact]
    public async Task CompanyRecordsAndUnknownTokensAreNotSignedIn()
    {
        var client = Site.Visitor(followRedirects: false);
        // A ct for a company record redirects to /Account and an unreadable token redirects to
        // /Listing. Neither one leaves a session, so the probe stays at error.
        var company = await client.GetAsync("Home/Index?ct=" + await Site.Ct("acme"));
        Assert.Equal("/Account", company.Headers.Location.OriginalString);
        Assert.Equal("error", (await client.Json("Product/GetSessionInfo")).GetString());
        var unknown = await client.GetAsync("Home/Index?ct=0123456789");
        Assert.Equal("/Listing", unknown.Headers.Location.OriginalString);
        Assert.Equal("error", (await client.Json("Product/GetSessionInfo")).GetString());
    }

    [Fact]
    public async Task LogoutEndsTheToken()
    {
        var client = Site.Visitor();
        string ct = await Site.Ct("bob");
        // After signing in with the ct and logging out, the client must land on /Listing with no
        // session. Reusing the same ct afterwards must not sign in again, so logout ends the token
        // itself and not only the site session.
        await client.GetAsync("Listing?ct=" + ct);
        var response = await client.GetAsync("Login/Logout");
        Assert.Equal("/Listing", response.RequestMessage.RequestUri.AbsolutePath);
        Assert.Equal("error", (await client.Json("Product/GetSessionInfo")).GetString());
        await client.GetAsync("Listing?ct=" + ct);
        Assert.Equal("error", (await client.Json("Product/GetSessionInfo")).GetString());
    }

    [Fact]
    public async Task AddressesAndCardsOfTheCustomer()
    {
        var client = await Site.Customer("ann");
        var addresses = await client.Json("Order/GetAddresses");
        Assert.Contains(addresses.GetProperty("AddressList").EnumerateArray(), a => a.GetProperty("City").GetString() == "Springfield");
        // Stored cards show only their last four digits, with every earlier digit as X: a 16-digit
        // card ending 1111 shows 12 X then 1111.
        Assert.Equal("XXXXXXXXXXXX1111", (await client.Json("Order/GetCreditCards"))[0].GetProperty("PartialCardNumber").GetString());
    }

    [Fact]
    public async Task AddAndChangeAddresses()
    {
        var client = await Site.Customer("bob");
        // The new address goes as one JSON string in the AddressObj query value, with its type
        // given as text.
        string json = JsonSerializer.Serialize(new { Address1 = "5 Elm Road", Address2 = "", City = "Toronto", State = "ON", CountryCode = "CAN", Country = "", PostalCode = "M5V", addressType = "shipping address" });
        var added = await client.Json("Order/AddAddress?AddressObj=" + Uri.EscapeDataString(json));
        long id = added.GetProperty("CustomerAddressId").GetInt64();
        var list = (await client.Json("Order/GetAddresses")).GetProperty("AddressList");
        // An address added with a shipping type must be flagged as the ship-to address.
        Assert.True(list.EnumerateArray().Single(a => a.GetProperty("CustomerAddressId").GetInt64() == id).GetProperty("ShipToFlag").GetBoolean());

        // Switching the new address to billing must leave exactly one billing address, the new
        // one. An unknown id such as 999 must answer the string FAIL.
        await client.Json($"Order/ChangeAddress?addId={id}&addtype=billing");
        var billing = (await client.Json("Order/GetAddresses")).GetProperty("BillingAddresses");
        Assert.Equal(id, billing.EnumerateArray().Single().GetProperty("CustomerAddressId").GetInt64());
        Assert.Equal("FAIL", (await client.Json("Order/ChangeAddress?addId=999&addtype=billing")).GetString());
    }

    [Fact]
    public async Task AddCreditCardKeepsTheLastFourDigits()
    {
        var client = await Site.Customer("bob");
        // A 16-digit number must be stored masked to its last four digits, so 5555444433332222
        // becomes XXXXXXXXXXXX2222.
        var ok = await client.Json("Order/AddCreditCard?CardType=MC&CardNumber=5555444433332222&Cvv=123&ExpDate=11&ExpYear=2030&NameOnCard=Bob+Jones");
        Assert.True(ok.GetProperty("Success").GetBoolean());
        var cards = (await client.Json("Order/GetCreditCards")).EnumerateArray();
        Assert.Contains(cards, c => c.GetProperty("PartialCardNumber").GetString() == "XXXXXXXXXXXX2222");
        // A month that is not a number must fail, with an error message that mentions format.
        var bad = await client.Json("Order/AddCreditCard?CardType=MC&CardNumber=5555444433332222&Cvv=123&ExpDate=xx&ExpYear=2030&NameOnCard=Bob");
        Assert.False(bad.GetProperty("Success").GetBoolean());
        Assert.Contains("format", bad.GetProperty("ErrorMessage").GetString());
    }

    [Fact]
    public async Task SignedInReviewsAndFavourites()
    {
        var client = await Site.Customer("ann");
        // Posting a rating and comment for a product returns the reviews, and the first entry must
        // carry the signed-in customer's name.
        var reviews = await client.Json("Product/GetProductReviews?productId=1004&starRating=4&comments=Thorough");
        Assert.Equal("Ann Smith", reviews[0].GetProperty("CustomerName").GetString());
        // A product saved to the wish list can then be removed, which answers the string
        // REMOVED_SUCCESSFULLY.
        await client.PostJson("Product/SaveWishList", new() { ["ProductId"] = "1005", ["CustomerID"] = "000100", ["From"] = "1" });
        Assert.Equal("REMOVED_SUCCESSFULLY", (await client.Json("Product/RemoveFavouriteItem?productid=1005")).GetString());
    }
}
