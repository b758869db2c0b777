// Stand-in for the association-management server (AMS) that the shop uses and that cannot be had
// here: a small working replacement, not the real product. It keeps customers, sign-in tokens,
// carts, coupons, tax and shipping rates, orders, downloadable files and print compositions in
// memory, loaded at start from data.json beside it. The sign-in service is a plain stand-in: a
// login form, and the token operations the shop calls. Listens where --urls says.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

// Serves the shop's sign-in, customer, cart, order, download and composition calls from one Store
// built on the loaded data. Every handler that changes state runs inside Locked, so the shared
// lists, dictionaries and counters change under a single lock. For sign-in, the form is shown only
// for a vendor token that BackUrl can decrypt. A correct login then creates a ct mapped to a
// token, and the token is mapped to the customer id. The browser is sent back with ct, and the
// service operations turn ct into that token and the token into the customer's id pair; logout
// drops both entries. Cart totals are worked out again from the owner's lines and coupons on each
// call. An order reads its discount from those totals before it empties the cart and coupons.
// Download counts are kept per customer and file, and WithCounts copies them onto order lines each
// time an order is returned.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var jsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), jsonOptions);
var store = new Store(data);
var gate = new object();
IResult Locked(Func<IResult> action) { lock (gate) return action(); }

// ---- Sign-in (SSO) ----
string LoginForm(string vi, string vt, string message) =>
    "<!DOCTYPE html><html><head><title>Sign in</title></head><body><h1>Sign in</h1>" +
    (message == null ? "" : "<p class=\"error\">" + WebUtility.HtmlEncode(message) + "</p>") +
    "<form method=\"post\" action=\"/sso/login\"><input type=\"hidden\" name=\"vi\" value=\"" + WebUtility.HtmlEncode(vi) + "\"/>" +
    "<input type=\"hidden\" name=\"vt\" value=\"" + WebUtility.HtmlEncode(vt) + "\"/>" +
    "<label>User name <input name=\"username\"/></label><label>Password <input type=\"password\" name=\"password\"/></label>" +
    "<button type=\"submit\">Sign in</button></form></body></html>";

app.MapGet("/sso/login", (string vi, string vt) =>
    store.BackUrl(vi, vt) == null ? Results.BadRequest("Invalid vendor token") : Results.Content(LoginForm(vi, vt, null), "text/html"));

app.MapPost("/sso/login", (HttpRequest request) => Locked(() =>
{
    var form = request.Form;
    string vi = form["vi"], vt = form["vt"];
    string backUrl = store.BackUrl(vi, vt);
    if (backUrl == null)
        return Results.BadRequest("Invalid vendor token");
    var login = data.Logins.FirstOrDefault(l => l.UserName == form["username"] && l.Password == form["password"]);
    if (login == null)
        return Results.Content(LoginForm(vi, vt, "Wrong user name or password."), "text/html");
    string ct = Guid.NewGuid().ToString("N"), token = Guid.NewGuid().ToString("N");
    store.Cts[ct] = token;
    store.Tokens[token] = login.MasterCustomerId;
    return Results.Redirect(backUrl + (backUrl.Contains('?') ? "&" : "?") + "ct=" + ct);
}));

app.MapGet("/sso/service/{operation}", (string operation, string vendorUsername, string vendorPassword, string customerToken) => Locked(() =>
{
    if (!data.Vendors.Any(v => v.UserName == vendorUsername && v.Password == vendorPassword) || customerToken == null)
        return Results.Text("");
    switch (operation)
    {
        case "CustomerTokenDecrypt":
            return Results.Text(store.Cts.GetValueOrDefault(customerToken, ""));
        case "TIMSSCustomerIdentifierGet":
            var customer = data.Customers.FirstOrDefault(c => c.MasterCustomerId == store.Tokens.GetValueOrDefault(customerToken));
            return Results.Text(customer == null ? "" : customer.MasterCustomerId + "|" + customer.SubCustomerId);
        case "SSOCustomerLogout":
            if (!store.Cts.Remove(customerToken, out string token))
                return Results.Text("false");
            store.Tokens.Remove(token);
            return Results.Text("true");
    }
    return Results.NotFound();
}));

// ---- Customers ----
app.MapGet("/data/customers/{id}", (string id) => Locked(() => Results.Json(store.Customer(id), jsonOptions)));
app.MapGet("/data/customers/{id}/addresses", (string id) => Locked(() => Results.Json(store.Customer(id)?.Addresses, jsonOptions)));
app.MapPost("/data/customers/{id}/addresses", (string id, AddressInput input) => Locked(() =>
{
    var customer = store.Customer(id);
    if (customer == null)
        return Results.NotFound();
    Address address;
    if (input.CustomerAddressId == null)
    {
        address = new Address
        {
            CustomerAddressId = data.Customers.SelectMany(c => c.Addresses).Select(a => a.CustomerAddressId).DefaultIfEmpty(0).Max() + 1,
            Address1 = input.Address1, Address2 = input.Address2, City = input.City, State = input.State, CountryCode = input.CountryCode,
            County = input.County, PostalCode = input.PostalCode, AddressTypeCodeString = input.AddressTypeCode, AddressStatusCode = input.AddressStatusCode,
            AddressLabel = input.AddressLabel, CompanyName = input.CompanyName, FormattedAddress = input.FormattedAddress, LabelName = input.LabelName
        };
        customer.Addresses.Add(address);
    }
    else
    {
        address = customer.Addresses.FirstOrDefault(a => a.CustomerAddressId == input.CustomerAddressId);
        if (address == null)
            return Results.Json<Address>(null, jsonOptions);
    }
    // a billing or shipping flag makes the address the customer's one billing or shipping address
    foreach (var other in customer.Addresses)
    {
        if (input.BillToFlag) other.BillToFlag = other == address;
        if (input.ShipToFlag) other.ShipToFlag = other == address;
    }
    return Results.Json(address, jsonOptions);
}));
app.MapGet("/data/customers/{id}/creditcards", (string id) => Locked(() => Results.Json(store.Customer(id)?.CreditCards, jsonOptions)));
app.MapPost("/data/customers/{id}/creditcards", (string id, CreditCardInput input) => Locked(() =>
{
    var customer = store.Customer(id);
    string digits = new string((input.CreditCardNumber ?? "").Where(char.IsDigit).ToArray());
    if (customer == null || digits.Length < 12 || input.ExpirationMonth < 1 || input.ExpirationMonth > 12)
        return Results.Json(false, jsonOptions);
    customer.CreditCards.Add(new CreditCard
    {
        PartialCardNumber = new string('X', digits.Length - 4) + digits[^4..],
        CreditCardType = input.ReceiptType,
        NameOnCard = input.NameOnCard,
        ExpirationDate = new DateTime(input.ExpirationYear, input.ExpirationMonth, 1).AddMonths(1).AddDays(-1)
    });
    return Results.Json(true, jsonOptions);
}));

// ---- Carts, coupons, tax ----
app.MapGet("/data/carts/{owner}", (string owner) => Locked(() => Results.Json(store.Lines(owner), jsonOptions)));
app.MapPost("/data/carts/{owner}/items", (string owner, CartLine line) => Locked(() =>
{
    if (line.Quantity <= 0)
        return Results.Json(new { IsAdded = false, WebShoppingCartItemId = 0 }, jsonOptions);
    line.Owner = owner;
    line.WebCartItemId = ++store.LastLineId;
    store.CartLines.Add(line);
    return Results.Json(new { IsAdded = true, WebShoppingCartItemId = line.WebCartItemId }, jsonOptions);
}));
app.MapPost("/data/carts/{owner}/remove", (string owner, CartLine line) => Locked(() =>
{
    store.CartLines.RemoveAll(x => x.Owner == owner && x.ProductID == line.ProductID);
    return Results.Json(new { IsAdded = false, WebShoppingCartItemId = 0 }, jsonOptions);
}));
app.MapPost("/data/carts/lines/remove", (List<long> ids) => Locked(() =>
    Results.Json(store.CartLines.RemoveAll(x => ids.Contains(x.WebCartItemId)) > 0, jsonOptions)));
app.MapPost("/data/carts/{owner}/clear", (string owner) => Locked(() =>
    Results.Json(store.CartLines.RemoveAll(x => x.Owner == owner) > 0, jsonOptions)));
app.MapPost("/data/carts/{owner}/coupons", (string owner, CouponAction action) => Locked(() =>
{
    var applied = store.AppliedCoupons.TryGetValue(owner, out var list) ? list : store.AppliedCoupons[owner] = new List<string>();
    if (action.Action == "apply" && data.Coupons.Any(c => c.Code == action.Code) && !applied.Contains(action.Code))
        applied.Add(action.Code);
    else if (action.Action == "remove")
        applied.Remove(action.Code);
    return Results.Json(store.Totals(owner, null, null, null), jsonOptions);
}));
app.MapGet("/data/carts/{owner}/totals", (string owner, string shipVia, string country, string state) => Locked(() =>
    Results.Json(store.Totals(owner, shipVia, country, state), jsonOptions)));

// ---- Look-up lists ----
app.MapGet("/data/shipvia", () => Results.Json(data.ShipVia, jsonOptions));
app.MapGet("/data/countries", () => Results.Json(data.Countries.Select(c => new { c.Code, c.Name }), jsonOptions));
app.MapGet("/data/countries/{code}/states", (string code) =>
    Results.Json(data.Countries.FirstOrDefault(c => c.Code == code)?.States ?? new List<Lookup>(), jsonOptions));

// ---- Orders ----
app.MapPost("/data/orders", (OrderInput input) => Locked(() =>
{
    if (input.Products == null || input.Products.Count == 0)
        return Results.BadRequest("The order has no lines.");
    if (input.Payment != null && string.IsNullOrEmpty(input.Payment.CreditCardNumber))
        return Results.BadRequest("The order's payment has no card.");
    string owner = input.BillMasterCustomerID;
    var order = new OrderSummary
    {
        CustomerId = owner,
        OrderNumber = (++store.LastOrderNumber).ToString(),
        OrderDate = DateTime.Now,
        TotalTax = input.Payment?.TotalTax ?? 0,
        TotalShipping = input.Payment?.TotalTotalShipping ?? 0,
        PaidWith = input.Payment?.CreditCardNumber is string card && card.Length >= 4 ? card[^4..] : null
    };
    int lineNumber = 0;
    foreach (var item in input.Products)
    {
        var file = data.Files.FirstOrDefault(f => f.ProductId == item.ProductId);
        order.Products.Add(new OrderLine
        {
            ProductID = item.ProductId, Quantity = item.Quantity, UnitPrice = item.BaseUnitPrice, OrderLineNumber = ++lineNumber,
            ECDFileId = file?.FileId ?? 0, ECDDownloadsAllowed = file?.DownloadsAllowed ?? 0
        });
    }
    order.SubTotal = order.Products.Sum(p => p.UnitPrice * p.Quantity);
    order.Discount = store.Totals(owner, null, null, null).Discount;
    order.Total = order.SubTotal - order.Discount + order.TotalTax + order.TotalShipping;
    store.Orders.Add(order);
    store.CartLines.RemoveAll(x => x.Owner == owner);
    store.AppliedCoupons.Remove(owner);
    return Results.Json(store.WithCounts(order), jsonOptions);
}));
app.MapGet("/data/customers/{id}/orders", (string id, int? page, int? size, string search, string type, DateTime? from, DateTime? to) => Locked(() =>
{
    var orders = store.Orders.Where(o => o.CustomerId == id);
    if (!string.IsNullOrEmpty(search))
        orders = type == "OrderNo" ? orders.Where(o => o.OrderNumber == search) : orders.Where(o => o.Products.Any(p => p.ProductID.ToString() == search));
    if (from != null) orders = orders.Where(o => o.OrderDate.Date >= from.Value.Date);
    if (to != null) orders = orders.Where(o => o.OrderDate.Date <= to.Value.Date);
    int pageSize = size > 0 ? size.Value : 10, pageNumber = page > 1 ? page.Value : 1;
    return Results.Json(orders.OrderByDescending(o => o.OrderDate).ThenByDescending(o => o.OrderNumber)
        .Skip((pageNumber - 1) * pageSize).Take(pageSize).Select(store.WithCounts).ToList(), jsonOptions);
}));
app.MapGet("/data/customers/{id}/orders/{number}", (string id, string number, DateTime? date) => Locked(() =>
{
    var order = store.Orders.FirstOrDefault(o => o.CustomerId == id && o.OrderNumber == number && (date == null || o.OrderDate.Date == date.Value.Date));
    return Results.Json(order == null ? null : store.WithCounts(order), jsonOptions);
}));

// ---- Downloadable files ----
app.MapGet("/data/customers/{id}/files", (string id) => Locked(() =>
    Results.Json(store.Orders.Where(o => o.CustomerId == id).SelectMany(o => store.WithCounts(o).Products.Where(p => p.ECDFileId > 0).Select(p => new
    {
        ProductId = p.ProductID, FileId = p.ECDFileId, data.Files.First(f => f.FileId == p.ECDFileId).FileName, o.OrderNumber, p.OrderLineNumber,
        DownloadsAllowed = p.ECDDownloadsAllowed, DownloadsCount = p.ECDDownloadsCount, DownloadsRemaining = p.ECDDownloadsRemaining
    })).ToList(), jsonOptions)));
app.MapPost("/data/customers/{id}/files/{fileId}/download", (string id, long fileId) => Locked(() =>
{
    var file = data.Files.FirstOrDefault(f => f.FileId == fileId);
    bool ordered = store.Orders.Any(o => o.CustomerId == id && o.Products.Any(p => p.ECDFileId == fileId));
    int count = store.Downloads.GetValueOrDefault((id, fileId));
    if (file == null || !ordered || count >= file.DownloadsAllowed)
        return Results.StatusCode(403);
    store.Downloads[(id, fileId)] = count + 1;
    return Results.Bytes(Encoding.UTF8.GetBytes(file.Content), "application/octet-stream");
}));

// ---- Print composition (a plain renderer stand-in: its pages are a blank image) ----
app.MapGet("/data/compose/templates/{group}/{name}/fields", (string group, string name) =>
    data.Templates.FirstOrDefault(t => t.Group == group && t.Name == name) is Template t ? Results.Json(t.Fields, jsonOptions) : Results.NotFound());
app.MapPost("/data/compose/compositions", (Composition composition) => Locked(() =>
{
    var template = data.Templates.FirstOrDefault(t => t.Group == composition.Group && t.Name == composition.Template);
    if (template == null)
        return Results.NotFound();
    composition.Id = store.Compositions.Count + 1;
    composition.Pages = template.Pages;
    store.Compositions.Add(composition);
    return Results.Json(composition.Id, jsonOptions);
}));
app.MapGet("/data/compose/compositions/{id}/pages/{page}", (HttpRequest request, int id, int page) => Locked(() =>
    store.Compositions.FirstOrDefault(c => c.Id == id) is Composition c && page >= 1 && page <= c.Pages
        ? Results.Json($"{request.Scheme}://{request.Host}/data/compose/images/{id}/{page}", jsonOptions) : Results.NotFound()));
app.MapGet("/data/compose/images/{id}/{page}", (int id, int page) =>
    Results.Bytes(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/x8AAwMCAO+ip1sAAAAASUVORK5CYII="), "image/png"));

app.Run();

class Store
{
    private readonly Data data;
    public Store(Data data) { this.data = data; }
    public Dictionary<string, string> Cts = new(), Tokens = new();
    public List<CartLine> CartLines = new();
    public Dictionary<string, List<string>> AppliedCoupons = new();
    public List<OrderSummary> Orders = new();
    public Dictionary<(string, long), int> Downloads = new();
    public List<Composition> Compositions = new();
    public long LastLineId, LastOrderNumber = 100000;

    public Customer Customer(string id) => data.Customers.FirstOrDefault(c => c.MasterCustomerId == id);

    public List<CartLine> Lines(string owner) => CartLines.Where(x => x.Owner == owner).ToList();

    /// <summary>The back URL inside a vendor token (AES with the vendor's block; IV first), or null.</summary>
    public string BackUrl(string vi, string vt)
    {
        var vendor = data.Vendors.FirstOrDefault(v => v.Identifier == vi);
        if (vendor == null || string.IsNullOrEmpty(vt))
            return null;
        try
        {
            byte[] bytes = Convert.FromHexString(vt);
            using var aes = Aes.Create();
            aes.Key = Convert.FromHexString(vendor.Block);
            string[] parts = Encoding.UTF8.GetString(aes.DecryptCbc(bytes[16..], bytes[..16])).Split('|', 2);
            return parts.Length == 2 && parts[0] == vendor.Password ? WebUtility.UrlDecode(parts[1]) : null;
        }
        catch (Exception) { return null; }
    }

    public Totals Totals(string owner, string shipVia, string country, string state)
    {
        var lines = Lines(owner);
        var coupons = AppliedCoupons.GetValueOrDefault(owner) ?? new List<string>();
        var totals = new Totals { SubTotal = lines.Sum(l => l.UnitPrice * l.Quantity) };
        totals.Coupons = coupons.Select(code => new Coupon { Code = code, Discount = Math.Round(totals.SubTotal * data.Coupons.First(c => c.Code == code).Percent / 100, 2) }).ToList();
        totals.Discount = totals.Coupons.Sum(c => c.Discount);
        totals.Shipping = lines.Count > 0 ? data.ShipVia.FirstOrDefault(s => s.Code == shipVia)?.Rate ?? 0 : 0;
        var rate = data.Countries.FirstOrDefault(c => c.Code == country)?.States.FirstOrDefault(s => s.Code == state)?.Rate;
        if (rate == null && shipVia != null)
            totals.Issues.Add(new Issue { Key = "SHIP_ADDRESS", Message = "No tax rate for the shipping address." });
        totals.Tax = Math.Round((totals.SubTotal - totals.Discount) * (rate ?? 0), 2);
        totals.Total = totals.SubTotal - totals.Discount + totals.Tax + totals.Shipping;
        return totals;
    }

    /// <summary>The order with each digital line's download count for the order's customer.</summary>
    public OrderSummary WithCounts(OrderSummary order)
    {
        foreach (var line in order.Products.Where(p => p.ECDFileId > 0))
        {
            line.ECDDownloadsCount = Downloads.GetValueOrDefault((order.CustomerId, line.ECDFileId));
            line.ECDDownloadsRemaining = line.ECDDownloadsAllowed - line.ECDDownloadsCount;
        }
        return order;
    }
}

class Data
{
    public List<Vendor> Vendors { get; set; }
    public List<Login> Logins { get; set; }
    public List<Customer> Customers { get; set; }
    public List<Lookup> ShipVia { get; set; }
    public List<Country> Countries { get; set; }
    public List<CouponCode> Coupons { get; set; }
    public List<FileEntry> Files { get; set; }
    public List<Template> Templates { get; set; }
}
class Vendor { public string Identifier { get; set; } public string UserName { get; set; } public string Password { get; set; } public string Block { get; set; } }
class Login { public string UserName { get; set; } public string Password { get; set; } public string MasterCustomerId { get; set; } }
class Customer
{
    public string MasterCustomerId { get; set; }
    public int SubCustomerId { get; set; }
    public string RecordType { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string CustomerName => FirstName + " " + LastName;
    public string Email { get; set; }
    public bool IsMember { get; set; }
    public string CurrencyCode { get; set; }
    public string CurrencyCodeString => CurrencyCode;
    public List<Address> Addresses { get; set; } = new();
    public List<CreditCard> CreditCards { get; set; } = new();
}
class Address
{
    public long CustomerAddressId { get; set; }
    public string Address1 { get; set; } public string Address2 { get; set; } public string Address3 { get; set; } public string Address4 { get; set; }
    public string AddressLabel { get; set; } public string AddressStatusCode { get; set; } public string AddressTypeCodeString { get; set; }
    public string AttentionLine { get; set; } public string City { get; set; } public string CompanyName { get; set; }
    public string CountryCode { get; set; } public string County { get; set; } public string State { get; set; } public string PostalCode { get; set; }
    public string FormattedAddress { get; set; } public string LabelName { get; set; }
    public bool BillToFlag { get; set; } public bool ShipToFlag { get; set; }
}
class AddressInput : Address { public new long? CustomerAddressId { get; set; } public string AddressTypeCode { get; set; } }
class CreditCard { public string PartialCardNumber { get; set; } public string CreditCardType { get; set; } public string NameOnCard { get; set; } public DateTime? ExpirationDate { get; set; } }
class CreditCardInput { public string ReceiptType { get; set; } public string CreditCardNumber { get; set; } public int ExpirationMonth { get; set; } public int ExpirationYear { get; set; } public string NameOnCard { get; set; } }
class Lookup { public string Code { get; set; } public string Name { get; set; } public decimal Rate { get; set; } }
class Country { public string Code { get; set; } public string Name { get; set; } public List<Lookup> States { get; set; } }
class CouponCode { public string Code { get; set; } public decimal Percent { get; set; } }
class CouponAction { public string Code { get; set; } public string Action { get; set; } }
class Coupon { public string Code { get; set; } public decimal Discount { get; set; } }
class Issue { public string Key { get; set; } public string Message { get; set; } }
class Totals
{
    public decimal SubTotal { get; set; } public decimal Discount { get; set; } public decimal Tax { get; set; } public decimal Shipping { get; set; } public decimal Total { get; set; }
    public List<Coupon> Coupons { get; set; } = new();
    public List<Issue> Issues { get; set; } = new();
}
class CartLine
{
    [System.Text.Json.Serialization.JsonIgnore] public string Owner { get; set; }
    public long WebCartItemId { get; set; }
    [System.Text.Json.Serialization.JsonPropertyName("productID")] public long ProductID { get; set; }
    public int Quantity { get; set; }
    public string ShipViaCode { get; set; }
    public decimal UnitPrice { get; set; }
}
class OrderItemInput { public long ProductId { get; set; } public decimal BaseUnitPrice { get; set; } public int Quantity { get; set; } }
class PaymentInput { public decimal TotalTax { get; set; } public decimal TotalTotalShipping { get; set; } public string CreditCardNumber { get; set; } }
class OrderInput { public string BillMasterCustomerID { get; set; } public List<OrderItemInput> Products { get; set; } public PaymentInput Payment { get; set; } }
class OrderLine
{
    public long ProductID { get; set; } public int Quantity { get; set; } public decimal UnitPrice { get; set; } public int OrderLineNumber { get; set; }
    public long ECDFileId { get; set; } public int ECDDownloadsAllowed { get; set; } public int ECDDownloadsCount { get; set; } public int ECDDownloadsRemaining { get; set; }
}
class OrderSummary
{
    [System.Text.Json.Serialization.JsonIgnore] public string CustomerId { get; set; }
    public string OrderNumber { get; set; } public DateTime OrderDate { get; set; }
    public decimal SubTotal { get; set; } public decimal Discount { get; set; } public decimal TotalTax { get; set; } public decimal TotalShipping { get; set; } public decimal Total { get; set; }
    public string PaidWith { get; set; }
    public List<OrderLine> Products { get; set; } = new();
}
class FileEntry { public long FileId { get; set; } public long ProductId { get; set; } public string FileName { get; set; } public int DownloadsAllowed { get; set; } public string Content { get; set; } }
class Template { public string Group { get; set; } public string Name { get; set; } public int Pages { get; set; } public List<Field> Fields { get; set; } }
class Field { public string Name { get; set; } public string Label { get; set; } }
class Composition { public int Id { get; set; } public string Group { get; set; } public string Template { get; set; } public string Data { get; set; } public int Pages { get; set; } }
