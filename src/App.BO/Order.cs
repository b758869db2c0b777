/*
 * Data shapes exchanged with the association-management server for carts, totals, orders and
 * downloads, plus the print-composition field list. Json.NET maps them by property name, so
 * renaming a property changes the JSON it reads or writes. OrderProvider sends an Order to create
 * an order, then fills each OrderSummary's CartProduct lines with name, image and discontinued
 * flag from the local database. Order-side quantities and sub-ids are short where the cart and
 * identity use int.
 */
using System;
using System.Collections.Generic;

namespace App.BO
{
    public class Cart
    {
        /// <summary>
        /// GetShoppingCart overwrites this with the database product found by productID.
        /// </summary>
        public Product product { get; set; }
        public long productID { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// The id RemoveShoppingCartItems takes to remove single lines.
        /// </summary>
        public long WebCartItemId { get; set; }
        public string CustomOrStandard { get; set; }
        public string ComposeFileUrl { get; set; }
    }

    public class ShoppingCartOperationResult
    {
        public bool IsAdded { get; set; }
        public long WebShoppingCartItemId { get; set; }
    }

    public class CouponDetails
    {
        public string Code { get; set; }
        public decimal Discount { get; set; }
    }

    /// <summary>What the server computes for the current cart: totals, coupons in force and issues.</summary>
    public class OrderTotals
    {
        public decimal SubTotal { get; set; }
        public decimal Discount { get; set; }
        public decimal Tax { get; set; }
        public decimal Shipping { get; set; }
        public decimal Total { get; set; }
        public List<CouponDetails> Coupons { get; set; }
        /// <summary>
        /// GetTaxAmount stores this under the vIssues session key, with null replaced by an empty
        /// list.
        /// </summary>
        public List<ValidationIssue> Issues { get; set; }
    }

    public class ValidationIssue
    {
        public string Key { get; set; }
        public string Message { get; set; }
    }

    public class ValidationClientResponse
    {
        public string Key { get; set; }
        public string Response { get; set; }
    }

    /// <summary>
    /// Every value, totals and card info included, is a string, and the addresses are given as ids.
    /// </summary>
    public class OrderRequestObj
    {
        public string ValidationResponses { get; set; }
        public string TotalTax { get; set; }
        public string TotalShipping { get; set; }
        public string shipViaCode { get; set; }
        public long BillingAddId { get; set; }
        public long ShippingAddId { get; set; }
        public string CreditCardInfo { get; set; }
        public string CcId { get; set; }
    }

    public class Order
    {
        public List<ValidationClientResponse> ValidationClientResponses { get; set; }
        public string ShipMasterCustomerID { get; set; }
        /// <summary>
        /// A short here, while Identity.SubCustomerId is an int.
        /// </summary>
        public short ShipSubCustomerID { get; set; }
        public string BillMasterCustomerID { get; set; }
        public short BillSubCustomerID { get; set; }
        public long BillAddressID { get; set; }
        public string ShipViaCode { get; set; }
        /// <summary>
        /// Each line carries its own ship address, ship-to customer and ship-via code besides the
        /// order-level ones.
        /// </summary>
        public List<OrderItem> Products { get; set; }
        public PaymentInput Payment { get; set; }
    }

    public class OrderItem
    {
        public long ProductId { get; set; }
        public decimal BaseUnitPrice { get; set; }
        public decimal ShippingAmount { get; set; }
        public long ShipAddressID { get; set; }
        public string ShipMasterCustomerID { get; set; }
        public string ShipViaCode { get; set; }
        /// <summary>
        /// A short, so one line holds at most 32767 units, unlike the int cart quantity.
        /// </summary>
        public short Quantity { get; set; }
        public bool AllowBackOrder { get; set; }
    }

    public class PaymentInput
    {
        public decimal Amount { get; set; }
        public string ReceiptType { get; set; }
        public string CurrencyCode { get; set; }
        public string CreditCardNumber { get; set; }
        public short ExpirationMonth { get; set; }
        public short ExpirationYear { get; set; }
        public string NameOnCard { get; set; }
        public string Cvv2 { get; set; }
        public decimal TotalTax { get; set; }
        public decimal TotalTotalShipping { get; set; }
        public string BillingAddressStreet { get; set; }
        public string BillingAddressCity { get; set; }
        public string BillingAddressState { get; set; }
        public string BillingAddressCountryCode { get; set; }
        public string BillingAddressPostalCode { get; set; }
        public string BillMasterCustomerId { get; set; }
        public int BillSubCustomerId { get; set; }
    }

    public class OrderSummary
    {
        public string OrderNumber { get; set; }
        public DateTime OrderDate { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Discount { get; set; }
        public decimal TotalTax { get; set; }
        public decimal TotalShipping { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// WithProducts fills ProductName, ProductImage and Discontinued on these lines from the
        /// database.
        /// </summary>
        public List<CartProduct> Products { get; set; }
    }

    public class CartProduct
    {
        /// <summary>
        /// Nullable, but WithProducts reads Value, so a line returned without an id throws there.
        /// </summary>
        public long? ProductID { get; set; }
        public string ProductName { get; set; }
        public int? Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public int OrderLineNumber { get; set; }
        public string ProductImage { get; set; }
        public bool Discontinued { get; set; }
        public long ECDFileId { get; set; }
        public int ECDDownloadsAllowed { get; set; }
        public int ECDDownloadsCount { get; set; }
        public int ECDDownloadsRemaining { get; set; }
    }

    /// <summary>
    /// One file in the list GetOrderedECDFileLinks returns. FileId, OrderNumber and OrderLineNumber
    /// are the values DownLoadFile's request is built from.
    /// </summary>
    public class OrderedFile
    {
        public long ProductId { get; set; }
        public string ProductImage { get; set; }
        public long FileId { get; set; }
        public string FileName { get; set; }
        public string OrderNumber { get; set; }
        public int OrderLineNumber { get; set; }
        public int DownloadsAllowed { get; set; }
        public int DownloadsCount { get; set; }
        public int DownloadsRemaining { get; set; }
    }

    /// <summary>
    /// Shared by the country, state and ship-via look-ups.
    /// </summary>
    public class LookupItem
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public decimal Rate { get; set; }
    }

    /// <summary>
    /// One field of a print template, as ProductComposeFileds returns it.
    /// </summary>
    public class ComposeField
    {
        public string Name { get; set; }
        public string Label { get; set; }
    }
}
