/*
 * Forwards cart, checkout, order-history, download and print-composition requests to the
 * association-management server through AmsService, taking the current customer from the ASP.NET
 * session. A cart is keyed by the signed-in customer's MasterCustomerId, or else by the visitor's
 * ShoppingGUID, escaped into the URL path. Order lines that come back are filled in with product
 * details read from the local database through clsProductsBAL. Some calls also record their
 * outcome under session keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using App.BO;

namespace App.BAL.Providers
{
    /// <summary>
    /// Carts, tax, coupons, look-up lists, orders, downloads and print composition on the
    /// association-management server. A cart belongs to the signed-in customer, else to the visitor.
    /// </summary>
    public class OrderProvider
    {
        private System.Web.SessionState.HttpSessionState Session
        {
            // Needs a live request with session state. Outside one, HttpContext.Current is null
            // and every cart call throws.
            get { return HttpContext.Current.Session; }
        }

        private string CartOwner()
        {
            Customer customer = Session["CustomerDetails"] as Customer;
            // A customer in session wins over the visitor GUID. With neither, Convert.ToString
            // gives an empty string, so the path becomes carts/ with no owner.
            return customer != null ? customer.MasterCustomerId : Convert.ToString(Session["ShoppingGUID"]);
        }

        private string CartPath()
        {
            return "carts/" + AmsService.Escape(CartOwner());
        }

        public object GetFeaturedProduct()
        {
            // The text is a SQL condition on the product alias inside GetProducts' subquery, so
            // featured must be a product column.
            return new clsProductsBAL().GetProducts("product.featured");
        }

        public ShoppingCartOperationResult AddItemToCart(Product product, int quantity)
        {
            return AddItemToCart(product, null, quantity);
        }

        public ShoppingCartOperationResult AddItemToCart(Product product, string shipViaCode, int quantity)
        {
            // Members get MemberPrice and everyone else gets Price. The flag matches when its text
            // is 1, so either the string or the integer 1 counts.
            bool member = Convert.ToString(Session["CustomerIsMember"]) == "1";
            return AmsService.Post<ShoppingCartOperationResult>(CartPath() + "/items",
                new { ProductId = product.ProductId, Quantity = quantity, ShipViaCode = shipViaCode, UnitPrice = member ? product.MemberPrice : product.Price });
        }

        /// <summary>Removes a product's lines from the cart of a customer, or of a visitor.</summary>
        public ShoppingCartOperationResult RemoveCartItems(string owner, long productId, bool isVisitor = false)
        {
            // Targets the owner passed in rather than the session's cart owner, and removes every
            // line of that product.
            return AmsService.Post<ShoppingCartOperationResult>("carts/" + AmsService.Escape(owner) + "/remove", new { ProductId = productId });
        }

        public void RemoveShoppingCartItems(List<long> webCartItemIds, bool isVisitor)
        {
            // Lines are named by WebCartItemId and posted as a JSON array; the bool reply is not
            // kept.
            AmsService.Post<bool>("carts/lines/remove", webCartItemIds);
        }

        public void RemoveExistingShoppingCartItemsForCurrentUser(string masterCustomerId, bool isVisitor)
        {
            // A null body serializes as the JSON literal null.
            AmsService.Post<bool>("carts/" + AmsService.Escape(masterCustomerId) + "/clear", null);
        }

        public List<Cart> GetShoppingCart()
        {
            // Each line costs one database query. A product no longer in the database leaves
            // product null.
            List<Cart> lines = AmsService.Get<List<Cart>>(CartPath());
            var bal = new clsProductsBAL();
            foreach (Cart line in lines)
                line.product = bal.GetProducts(line.productID);
            return lines;
        }

        public OrderTotals ApplyCouponforOrder(string coupon, string action)
        {
            return AmsService.Post<OrderTotals>(CartPath() + "/coupons", new { Code = coupon, Action = action });
        }

        /// <summary>Tax and shipping of the current cart for its shipping address.</summary>
        public OrderTotals GetTaxAmount(string shipViaCode)
        {
            Addresses addresses = Session["CustomerAddresses"] as Addresses;
            // Uses the first address marked ShipToFlag. With no addresses in session, or none
            // marked, country and state are left off the query.
            Address shipTo = addresses != null ? addresses.AddressList.FirstOrDefault(x => x.ShipToFlag) : null;
            OrderTotals totals = AmsService.Get<OrderTotals>(CartPath() + "/totals?shipVia=" + AmsService.Escape(shipViaCode)
                + (shipTo != null ? "&country=" + AmsService.Escape(shipTo.CountryCode) + "&state=" + AmsService.Escape(shipTo.State) : ""));
            // Stores the server's issues as an empty list rather than null, so readers of vIssues
            // can enumerate them directly.
            Session["OnLastStep"] = true;
            Session["vIssues"] = totals.Issues ?? new List<ValidationIssue>();
            return totals;
        }

        public List<LookupItem> GetCountries()
        {
            return AmsService.Get<List<LookupItem>>("countries");
        }

        public List<LookupItem> GetStates(string countrycode)
        {
            return AmsService.Get<List<LookupItem>>("countries/" + AmsService.Escape(countrycode) + "/states");
        }

        public List<LookupItem> GetShipViaCodes()
        {
            return AmsService.Get<List<LookupItem>>("shipvia");
        }

        /// <summary>Places the order; the server empties the cart. The summary is kept for the thank-you page.</summary>
        public OrderSummary CreateOrder(Order order)
        {
            // WithProducts runs before the session is written, so the stored summary already
            // carries names and images.
            OrderSummary summary = WithProducts(AmsService.Post<OrderSummary>("orders", order));
            Session["OrderProducts"] = summary;
            Session["AddToCartProducts"] = null;
            return summary;
        }

        private static OrderSummary WithProducts(OrderSummary summary)
        {
            // Tolerates a null summary or line list. Products missing from the database keep the
            // server's values.
            if (summary != null && summary.Products != null)
            {
                var bal = new clsProductsBAL();
                foreach (CartProduct line in summary.Products)
                {
                    // Every line must carry a ProductID, because Value throws on a null one.
                    Product product = bal.GetProducts(line.ProductID.Value);
                    if (product != null)
                    {
                        line.ProductName = product.ProductName;
                        line.ProductImage = product.ProductImage;
                        line.Discontinued = product.Discontinued;
                    }
                }
            }
            return summary;
        }

        private static List<OrderSummary> GetOrders(string customerId, string query)
        {
            // query is appended after the question mark as it stands, so callers escape any
            // free-text parts. Each summary then costs one product lookup per line.
            return AmsService.Get<List<OrderSummary>>("customers/" + AmsService.Escape(customerId) + "/orders?" + query).Select(WithProducts).ToList();
        }

        public List<OrderSummary> GetOrderHistroy(string customerId, int pageno, int pagesize)
        {
            // For example, page 2 with size 20 asks for orders?page=2&size=20.
            return GetOrders(customerId, "page=" + pageno + "&size=" + pagesize);
        }

        public List<OrderSummary> GetSearchedOrderHistroy(string searchWord, string searchType, string customerId, int pageno, int pagesize)
        {
            return GetOrders(customerId, "page=" + pageno + "&size=" + pagesize + "&search=" + AmsService.Escape(searchWord) + "&type=" + AmsService.Escape(searchType));
        }

        public List<OrderSummary> GetSearchedOrderHistroyByDates(string startDate, string endDate, string customerId, int pageno, int pagesize)
        {
            // The date strings are escaped but not parsed or reformatted.
            return GetOrders(customerId, "page=" + pageno + "&size=" + pagesize + "&from=" + AmsService.Escape(startDate) + "&to=" + AmsService.Escape(endDate));
        }

        public List<OrderSummary> GetOrderReOrder(string ordernumber, string searchType, string customerId, int pageno, int pagesize)
        {
            return GetSearchedOrderHistroy(ordernumber, searchType, customerId, pageno, pagesize);
        }

        /// <summary>One order by number (and date, when given), or null.</summary>
        public OrderSummary GetOrderSummary(string ordernumber, DateTime? orderdate, string customerId)
        {
            // Any time of day is dropped; only the yyyy-MM-dd date is sent.
            return WithProducts(AmsService.Get<OrderSummary>("customers/" + AmsService.Escape(customerId) + "/orders/" + AmsService.Escape(ordernumber)
                + (orderdate.HasValue ? "?date=" + orderdate.Value.ToString("yyyy-MM-dd") : "")));
        }

        public List<OrderedFile> GetOrderedECDFileLinks(string customerId)
        {
            return AmsService.Get<List<OrderedFile>>("customers/" + AmsService.Escape(customerId) + "/files");
        }

        /// <summary>The file's bytes, for a file the signed-in customer ordered while downloads remain; counts the download.</summary>
        public byte[] DownLoadFile(string filename, string prodid, string fileid, string ordernumber, string orderlinenumber)
        {
            // With no customer in session the cast yields null and the next line throws, so only a
            // signed-in customer gets a download.
            Customer customer = (Customer)Session["CustomerDetails"];
            return AmsService.PostForBytes("customers/" + AmsService.Escape(customer.MasterCustomerId) + "/files/" + AmsService.Escape(fileid) + "/download",
                new { OrderNumber = ordernumber, OrderLineNumber = orderlinenumber });
        }

        public List<ComposeField> ProductComposeFileds(string Group, string TemplateName)
        {
            return AmsService.Get<List<ComposeField>>("compose/templates/" + AmsService.Escape(Group) + "/" + AmsService.Escape(TemplateName) + "/fields");
        }

        /// <summary>Composes the template with the data and answers the URL of the page asked for.</summary>
        public string PreviewUrl(string GroupName, string TemplateName, string ComposeData, int PageNumber)
        {
            // Takes two round trips: the composition is created first, and its server-assigned id
            // then selects the page.
            int compositionId = AmsService.Post<int>("compose/compositions", new { Group = GroupName, Template = TemplateName, Data = ComposeData });
            return GetPageURL(compositionId, PageNumber);
        }

        public string GetPageURL(int CompositionID, int PageOrChunkNumber)
        {
            // The reply is a JSON string, which Json.NET unquotes into the plain URL.
            return AmsService.Get<string>("compose/compositions/" + CompositionID + "/pages/" + PageOrChunkNumber);
        }
    }
}
