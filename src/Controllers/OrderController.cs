/*
 * Exposes the storefront's checkout and order-history endpoints, mostly as JSON actions that read
 * the signed-in customer from session state and hand the work to the providers. Checkout data
 * moves through session keys: the customer, saved addresses and cards, the cart, validation issues
 * and membership status are all read here, and CreateOrderNew turns them into an Order for
 * OrderProvider.CreateOrder. The history actions fetch orders and then fill in product images and
 * discontinued flags from the product list that HomeController caches under "products". File
 * downloads take two calls: DownloadAttachment stores the bytes in TempData, and Download streams
 * them on the next request. Every failure is logged through AppLog and returned as a sentinel
 * string, an object with Success false, or null.
 */
using App.BAL;
using App.BAL.Providers;
using App.BO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using static Shopping.Controllers.ProductController;

namespace Shopping.Controllers
{
    public class OrderController : Controller
    {
        /// <summary>
        /// Set once, when the controller instance is built, with the current culture's date format.
        /// Every log entry written by this instance stamps this value, not a fresh reading of the
        /// clock.
        /// </summary>
        string USDate = DateTime.Now.ToString();

        #region Customer Functions

        /// <summary>
        /// Fetch the Addresses
        /// </summary>
        /// <returns></returns>
        public JsonResult GetAddresses()
        {
            try
            {
                // Starts from an empty, non-null address list so that the client always gets an
                // object with an AddressList array, even when the session holds no addresses.
                Addresses Addresses = new Addresses() { AddressList = new List<Address>() };
                //Get Addresses from Session
                if (Session["CustomerAddresses"] != null)
                    Addresses = (Addresses)Session["CustomerAddresses"];

                // Hands back the session copy unchanged; no provider is called, so this is only as
                // current as whatever last wrote "CustomerAddresses".
                return Json(Addresses, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // Builds the log prefix from a line feed and a carriage return, then "Date :" and
                // USDate, then another line feed and carriage return and "Error : ". The exception
                // and this controller's type go to AppLog with it. Every catch block in this class
                // uses the same prefix.
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                // Failures come back as the bare string "ADDED_FAIL" instead of an address object,
                // so the client has to check the shape of the response.
                return Json("ADDED_FAIL", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Fetch the Credit Cards
        /// </summary>
        /// <returns></returns>
        public JsonResult GetCreditCards()
        {
            try
            {
                // Defaults to an empty list, so the JSON is [] when no cards have been loaded into
                // the session.
                List<CreditCardDetails> creditcards = new List<CreditCardDetails>();
                //Get CreditCards from Session
                if (Session["CustomerCreditCards"] != null)
                    creditcards = (List<CreditCardDetails>)Session["CustomerCreditCards"];

                // Returns the session card list unchanged, with no provider round trip.
                return Json(creditcards, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("ADDED_FAIL", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Add new Address
        /// </summary>
        /// <returns></returns>
        public JsonResult AddAddress(string AddressObj)
        {
            try
            {
                // AddressObj must be a JSON object with the keys Address1, Address2, addressType,
                // City, State, CountryCode, Country and PostalCode. Malformed JSON, or a missing
                // key (the indexer yields null and ToString then throws), ends in the catch and
                // the "ADDED_FAIL" reply.
                JObject jObj = JObject.Parse(AddressObj);
                // A signed-in customer is required. With no "CustomerDetails" in session, reading
                // MasterCustomerId throws and the call returns "ADDED_FAIL".
                var cust = (Customer)System.Web.HttpContext.Current.Session["CustomerDetails"];
                var mId = cust.MasterCustomerId;

                // New addresses are always type HOME, status GOOD and priority 0. CompanyName,
                // AddressLabel, LabelName and FormattedDetail all copy Address1, and County takes
                // the "Country" key. addressType is lower-cased and matched against "billing
                // address" or "shipping address". For example, "Shipping Address" sets only
                // ShipToFlag, and any other text leaves both flags false.
                var inputObj = new AddressInput()
                {
                    CustomerAddressId = null,
                    InternalKey = "",
                    NavigationKey = "",
                    MasterCustomerId = mId,
                    SubCustomerId = 0,
                    AddressTypeCode = "HOME",
                    PrioritySeq = 0, // for new address
                    Address1 = jObj["Address1"].ToString(),
                    Address2 = jObj["Address2"].ToString(),
                    Address3 = "",
                    Address4 = "",
                    AddressLabel = jObj["Address1"].ToString(), // Default to Address1
                    AddressStatusCode = "GOOD",
                    AttentionLine = "",
                    BillToFlag = (jObj["addressType"].ToString().ToLower() == "billing address" ? true : false),
                    ShipToFlag = (jObj["addressType"].ToString().ToLower() == "shipping address" ? true : false),
                    CompanyName = jObj["Address1"].ToString(),
                    City = jObj["City"].ToString(),
                    State = jObj["State"].ToString(),
                    CountryCode = jObj["CountryCode"].ToString(),
                    County = jObj["Country"].ToString(),
                    PostalCode = jObj["PostalCode"].ToString(),
                    ConfidentialFlag = false,
                    DirectoryFlag = true,
                    FormattedAddress = jObj["Address1"].ToString() + " " + jObj["Address2"].ToString() + " " + jObj["City"].ToString() + " " + jObj["State"].ToString() + " " + jObj["PostalCode"].ToString(),
                    FormattedDetail = jObj["Address1"].ToString(),
                    JobTitle = "",
                    LabelName = jObj["Address1"].ToString(),
                    MailStop = "",
                    PersonalLine = "",
                    OverrideAddressValidation = false,
                    OwnerAddressId = 0,
                    LinkToOwnersAddress = false,
                    OwnerAddressStatusCode = "",
                    OwnerRecordType = "",
                    OwnerCompanyName = "",
                    SeasonalStartDate = null,
                    SeasonalEndDate = null,
                    RecurFlag = false,
                    WebMobileDirectory = false,

                    CreateNewAddressIfOrdersExist = true,
                    CreateRelationshipRecord = false,
                    SetRelationshipAsPrimary = false,
                    EndOldPrimaryRelationship = false
                };

                // Whatever CreateCustomerAddress returns goes back to the client unchanged as
                // JSON.
                var CustomerAddress = new CustomerProvider().CreateCustomerAddress(inputObj);

                return Json(CustomerAddress, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("ADDED_FAIL", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Update-Add address
        /// </summary>
        /// <returns></returns>
        public JsonResult ChangeAddress(string addId, string addtype)
        {
            try
            {
                // Falls back to an empty list, so with no session addresses the lookup below finds
                // nothing and the reply is "FAIL".
                Addresses Addresses = new Addresses() { AddressList = new List<Address>() };
                //Get Addresses from Session
                Customer customer = (Customer)System.Web.HttpContext.Current.Session["CustomerDetails"];
                // The null-conditional operator lets a missing session customer through without an
                // exception here. The later check on customer then turns that case into "FAIL".
                var mId = customer?.MasterCustomerId;
                if (Session["CustomerAddresses"] != null)
                    Addresses = (Addresses)Session["CustomerAddresses"];
                // addId is converted inside the lambda, once for each address. Non-numeric text
                // throws a FormatException and the reply is "ADDED_FAIL", while a null addId
                // converts to 0. Only the first address with a matching id is used.
                Address addressResult = Addresses.AddressList.Where(x => x.CustomerAddressId == Convert.ToInt64(addId)).FirstOrDefault();
                if (addressResult != null && customer != null)
                {
                    // Sends an existing address back through CreateCustomerAddress with its own
                    // CustomerAddressId, PrioritySeq 1, SetRelationshipAsPrimary true and
                    // validation overridden. That makes it the primary billing or shipping
                    // address. addtype is matched lower-cased against "billing" or "shipping",
                    // without the " address" suffix that AddAddress expects. A null addtype
                    // throws, and an empty County falls back to CountryCode.
                    var addInput = new AddressInput()
                    {
                        AddedOrModifiedBy = mId,
                        Address1 = addressResult.Address1,
                        Address2 = addressResult.Address2,
                        Address3 = addressResult.Address3,
                        Address4 = addressResult.Address4,
                        AddressLabel = addressResult.AddressLabel,
                        AddressStatusCode = addressResult.AddressStatusCode,
                        AddressTypeCode = addressResult.AddressTypeCodeString,
                        AttentionLine = addressResult.AttentionLine,
                        BillToFlag = addtype.ToLower() == "billing" ? true : false,
                        City = addressResult.City,
                        CompanyName = addressResult.CompanyName,
                        ConfidentialFlag = addressResult.ConfidentialFlag,
                        CountryCode = addressResult.CountryCode,
                        County = string.IsNullOrEmpty(addressResult.County) ? addressResult.CountryCode : addressResult.County,
                        CreateNewAddressIfOrdersExist = true,
                        CreateRelationshipRecord = false,
                        CustomerAddressId = addressResult.CustomerAddressId,
                        DirectoryFlag = addressResult.DirectoryFlag,
                        EndOldPrimaryRelationship = false,
                        FormattedAddress = addressResult.FormattedAddress,
                        FormattedDetail = addressResult.FormattedDetail,
                        JobTitle = addressResult.JobTitle,
                        LabelName = addressResult.LabelName,
                        LinkToOwnersAddress = false,
                        MasterCustomerId = mId,
                        MailStop = addressResult.MailStop,
                        OverrideAddressValidation = true,
                        PostalCode = addressResult.PostalCode,
                        OwnerAddressStatusCode = "GOOD",
                        PrioritySeq = 1,
                        RecurFlag = false,
                        SeasonalEndDate = addressResult.SeasonalEndDate,
                        SeasonalStartDate = addressResult.SeasonalStartDate,
                        SetRelationshipAsPrimary = true,
                        State = addressResult.State,
                        WebMobileDirectory = addressResult.WebMobileDirectory,
                        SubCustomerId = 0,
                        ShipToFlag = addtype.ToLower() == "shipping" ? true : false,
                        OwnerAddressId = null
                    };
                    // The provider result is returned unchanged. Only this branch reaches the
                    // provider.
                    var Result = new CustomerProvider().CreateCustomerAddress(addInput);
                    return Json(Result, JsonRequestBehavior.AllowGet);
                }
                // Reached when the id matches no session address or no customer is signed in.
                return Json("FAIL", JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("ADDED_FAIL", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Takes the card fields as plain strings from the client. ExpDate holds the expiry month
        /// and ExpYear the year, and both are converted to short below.
        /// </summary>
        public JsonResult AddCreditCard(string CardType, string CardNumber, string Cvv, string ExpDate, string ExpYear, string NameOnCard)
        {
            try
            {
                var creditcardObj = new CreditCardInput();
                // Like AddAddress, this needs a session customer. Without one, reading
                // MasterCustomerId throws and the reply is Success false with the exception
                // message.
                var cust = (Customer)System.Web.HttpContext.Current.Session["CustomerDetails"];
                var mId = cust.MasterCustomerId;

                creditcardObj.InternalKey = "";
                creditcardObj.NavigationKey = "";
                creditcardObj.MasterCustomerId = mId;
                creditcardObj.SubCustomerId = 0;
                creditcardObj.ReceiptType = CardType;
                creditcardObj.CreditCardNumber = CardNumber;
                // Convert.ToInt16 turns a null string into 0, throws a FormatException on
                // non-numeric text and an OverflowException outside the short range. The
                // exceptions end in the catch. For example, "07" becomes 7 and "2031" becomes
                // 2031.
                creditcardObj.ExpirationMonth = Convert.ToInt16(ExpDate);
                creditcardObj.ExpirationYear = Convert.ToInt16(ExpYear);
                creditcardObj.Cvv2 = Cvv;
                creditcardObj.NameOnCard = NameOnCard;
                // The billing address fields and AddedOrModifiedBy are sent as empty strings. No
                // address is tied to the card here.
                creditcardObj.BillingAddressStreet ="";
                creditcardObj.BillingAddressCity ="";
                creditcardObj.BillingAddressState ="";
                creditcardObj.BillingAddressPostalCode ="";
                creditcardObj.BillingAddressCountryCode ="";
                creditcardObj.AddedOrModifiedBy = "";
                // The provider returns a nullable bool, so its outcome can be true, false or null.
                bool? ok = new CustomerProvider().AddNewCreditCard(creditcardObj);
                // Success only means that no exception was thrown. A provider result of false
                // still gives {Success: true, AddCreditCardResult: false}, so the client must
                // check both fields.
                return Json(new { Success = true, AddCreditCardResult = ok }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                // The raw exception message is passed to the client.
                return Json(new { Success = false, ErrorMessage = ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion Customer Functions

        #region Public Functions

        //For finding the whether the coupon is Valid
        public JsonResult ApplyCouponforOrder(string Coupon, string actionstring)
        {
            try
            {
                // actionstring goes to the provider unchanged. The result is treated below as the
                // order state after the change, and its Coupons list is searched for the requested
                // code.
                var tasResult = new OrderProvider().ApplyCouponforOrder(Coupon, actionstring);

                if (tasResult != null)
                {
                    bool CouponFlag = false;
                    // For "apply", success requires the returned coupons to include Coupon by
                    // exact, case-sensitive match. For "remove", success requires the code to be
                    // absent. For example, removing "SAVE10" while the result still lists "SAVE10"
                    // ends in "Coupon not found". Any other actionstring also falls through to
                    // that message.
                    if (actionstring == "apply")
                    {
                        if (tasResult.Coupons != null && tasResult.Coupons.Count > 0)
                        {
                            // The loop does not stop at a match. It only raises the flag, so
                            // duplicate codes make no difference.
                            foreach (CouponDetails currentCoupon in tasResult.Coupons)
                            {
                                if (currentCoupon.Code == Coupon)
                                    CouponFlag = true;
                            }
                        }
                        if (CouponFlag)
                            return Json(new { Success = true, Resource = tasResult, Message = "Coupon applied successfully." }, JsonRequestBehavior.AllowGet);

                    }
                    else if (actionstring == "remove")
                    {
                        // Runs the same presence test as the apply branch, but here a match means
                        // the removal did not take effect.
                        if (tasResult.Coupons != null && tasResult.Coupons.Count > 0)
                        {
                            foreach (CouponDetails currentCoupon in tasResult.Coupons)
                            {
                                if (currentCoupon.Code == Coupon)
                                    CouponFlag = true;
                            }
                        }
                        if (!CouponFlag)
                            return Json(new { Success = true, Resource = tasResult, Message = "Coupon removed successfully." }, JsonRequestBehavior.AllowGet);

                    }
                }
                // One message covers every failure: a null provider result, an apply that did not
                // stick, a remove that did not stick and an unknown action.
                return Json(new { Success = false, Message = "Coupon not found" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json(new { Success = false, ErrorMessage = ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }


        //To create the order
        public JsonResult CreateOrderNew(OrderRequestObj obj)
        {
            try
            {
                // The session cart is a List<Cart>. When it is null, no order is built and the
                // reply is "No products found", though the steps in the OnLastStep block may still
                // run first.
                var products = Session["AddToCartProducts"] as List<Cart>;
                // obj.ValidationResponses must hold a JSON array of validation responses.
                // Malformed text throws into the catch, where the raw message goes back to the
                // client.
                List<ValidationClientResponse> resobj = JsonConvert.DeserializeObject<List<ValidationClientResponse>>(obj.ValidationResponses);
                // The customer is read without a null check. Its MasterCustomerId is used from
                // here on, so a missing session customer throws into the catch.
                Customer customer = (Customer)System.Web.HttpContext.Current.Session["CustomerDetails"];
                // "OnLastStep" marks the final checkout step. At that point the customer's
                // server-side cart is cleared and rebuilt from the session cart, so that each cart
                // line gets a fresh WebCartItemId before the order is built.
                if (Session["OnLastStep"] != null)
                {
                    //Remove cart items and add again --and updating cartitemids to cart products
                    if (Session["AddToCartProducts"] != null)
                    {
                        // Clears the customer's existing server cart first, so re-adding the
                        // session items below does not create duplicate lines.
                        new OrderProvider().RemoveExistingShoppingCartItemsForCurrentUser(customer.MasterCustomerId, false);
                        foreach (var prod in products)
                        {
                            // insObj only carries the new cart item id. The id is copied onto
                            // prod, which is the element held in the session list, so the session
                            // cart is updated in place.
                            Cart insObj = new Cart();
                            insObj.product = prod.product;
                            insObj.Quantity = prod.Quantity;
                            // Each item is added with the ship via code exactly as received.
                            // Defaulting a blank code to "UPS-G" happens only later, so an empty
                            // code reaches AddItemToCart unchanged here.
                            insObj.WebCartItemId = Convert.ToInt64(new OrderProvider().AddItemToCart(prod.product, obj.shipViaCode, prod.Quantity).WebShoppingCartItemId);
                            prod.WebCartItemId = insObj.WebCartItemId;
                        }
                    }

                    // Runs the tax lookup for the ship via code after the server cart has been
                    // rebuilt. GetTax applies its own "UPS-G" default when the code is blank.
                    GetTax(obj.shipViaCode);

                    // The session validation issues and the client's responses are paired by
                    // position, not by any key, and only up to the shorter list. For example, with
                    // 3 issues and 2 responses, responses 0 and 1 take the keys of issues 0 and 1.
                    if (Session["vIssues"] != null)
                    {
                        var pIssues = Session["vIssues"] as List<ValidationIssue>;
                        if (pIssues.Count > 0 && resobj.Count > 0)
                        {
                            for (int i = 0; i < pIssues.Count && i < resobj.Count; i++)
                            {
                                resobj[i].Key = pIssues[i].Key;
                            }
                        }
                    }
                }
                #region Order Obj

                // Blank tax and shipping become "0" so that the Convert.ToSingle calls below do
                // not throw on an empty string. Non-numeric text would still throw into the catch.
                if (string.IsNullOrEmpty(obj.TotalTax))
                    obj.TotalTax = "0";
                if (string.IsNullOrEmpty(obj.TotalShipping))
                    obj.TotalShipping = "0";
                if (string.IsNullOrEmpty(obj.shipViaCode))
                    obj.shipViaCode = "UPS-G";

                // The same customer is both ship-to and bill-to. SubCustomerId is narrowed to
                // short with Convert.ToInt16.
                Order order = new Order();
                order.ValidationClientResponses = resobj;
                order.ShipMasterCustomerID = customer.MasterCustomerId;
                order.ShipSubCustomerID = Convert.ToInt16(customer.SubCustomerId);
                order.BillMasterCustomerID = customer.MasterCustomerId;
                order.BillSubCustomerID = Convert.ToInt16(customer.SubCustomerId);
                order.BillAddressID = obj.BillingAddId;
                order.ShipViaCode = obj.shipViaCode;
                // The running total is a float, so it carries float rounding into Payment.Amount
                // later.
                float total = 0;
                // Membership is taken from the "CustomerIsMember" session value, which is compared
                // as the string "1".
                var CustomerStatus = System.Web.HttpContext.Current.Session["CustomerIsMember"];
                order.Products = new List<OrderItem>();
                // memberprice is reset for each item. If "CustomerIsMember" is missing from
                // session, no price branch runs and the line goes out with BaseUnitPrice 0 and
                // adds nothing to total.
                float memberprice = 0;
                if (products != null)
                {
                    foreach (Cart currentProduct in products)
                    {
                        memberprice = 0;
                        if (CustomerStatus != null)
                        {
                            // Members pay MaxMemberPrice for "custom" items, MinMemberPrice for
                            // "standard" items and MemberPrice for anything else, including a null
                            // CustomOrStandard. The match ignores case.
                            if (CustomerStatus.ToString() == "1")
                            {
                                if (currentProduct.CustomOrStandard != null)
                                {
                                    if (currentProduct.CustomOrStandard.ToLower() == "custom")
                                        memberprice = Convert.ToSingle(currentProduct.product.MaxMemberPrice);
                                    else if (currentProduct.CustomOrStandard.ToLower() == "standard")
                                        memberprice = Convert.ToSingle(currentProduct.product.MinMemberPrice);
                                    else
                                        memberprice = Convert.ToSingle(currentProduct.product.MemberPrice);
                                }
                                else
                                    memberprice = Convert.ToSingle(currentProduct.product.MemberPrice);
                            }
                            else
                            {
                                // Non-members follow the same custom/standard rule with
                                // MaxListPrice, MinListPrice and Price.
                                if (currentProduct.CustomOrStandard != null)
                                {
                                    if (currentProduct.CustomOrStandard.ToLower() == "custom")
                                        memberprice = Convert.ToSingle(currentProduct.product.MaxListPrice);
                                    else if (currentProduct.CustomOrStandard.ToLower() == "standard")
                                        memberprice = Convert.ToSingle(currentProduct.product.MinListPrice);
                                    else
                                        memberprice = Convert.ToSingle(currentProduct.product.Price);
                                }
                                else
                                    memberprice = Convert.ToSingle(currentProduct.product.Price);
                            }
                        }

                        // Every line carries the full order TotalShipping as its ShippingAmount,
                        // plus the same shipping address and ship via code. Quantity is cast to
                        // short.
                        order.Products.Add(new OrderItem()
                        {
                            ProductId = currentProduct.product.ProductId,
                            BaseUnitPrice = (decimal)memberprice,
                            ShippingAmount = Convert.ToDecimal(obj.TotalShipping),
                            ShipAddressID = obj.ShippingAddId,
                            ShipMasterCustomerID = customer.MasterCustomerId,
                            ShipViaCode = obj.shipViaCode,
                            Quantity = (short)currentProduct.Quantity,
                            AllowBackOrder = currentProduct.product.BackorderAvailable
                        });
                        // For example, 3 units at 10.00 and 2 at 5.50 give 41.0. Adding tax of
                        // 3.28 and shipping of 7.50 below makes a total of 51.78, subject to float
                        // rounding.
                        total = total + (memberprice * currentProduct.Quantity);
                    }
                    float tax = Convert.ToSingle(obj.TotalTax);
                    float shipping = Convert.ToSingle(obj.TotalShipping);
                    total = total + tax + shipping;
                    // Payment is only set up for a positive total. A zero total, or a negative
                    // one, leaves order.Payment unset and goes straight to CreateOrder.
                    if (total > 0)
                    {
                        // A new card arrives as a JSON string in CreditCardInfo. Otherwise a saved
                        // session card is chosen by comparing the last four characters of its
                        // PartialCardNumber with obj.CcId.
                        SaveCreditcardInput cardInput = null;
                        if (obj.CreditCardInfo != null)
                            cardInput = JsonConvert.DeserializeObject<SaveCreditcardInput>(obj.CreditCardInfo);
                        else
                        {
                            var iscreditcardinwebsite = new List<CreditCardDetails>();
                            if (Session["CustomerCreditCards"] != null)
                                iscreditcardinwebsite = (List<CreditCardDetails>)Session["CustomerCreditCards"];
                            // Substring throws when a saved PartialCardNumber has fewer than four
                            // characters. Only the first match is used when two cards share the
                            // same last four.
                            var SelectdCreditCardDetails = iscreditcardinwebsite.Where(x => x.PartialCardNumber.Substring(x.PartialCardNumber.Length - 4) == obj.CcId).ToList().FirstOrDefault();
                            if (SelectdCreditCardDetails != null)
                            {
                                cardInput = new SaveCreditcardInput();
                                cardInput.CreditCardNumber = SelectdCreditCardDetails.PartialCardNumber;
                                cardInput.CreditCardType = SelectdCreditCardDetails.CreditCardType;
                                cardInput.NameOnCard = SelectdCreditCardDetails.NameOnCard;
                                // ExpirationDate.Value throws when a saved card has no expiry
                                // date. Month and year are cast to short.
                                cardInput.ExpirationMonth = (short)SelectdCreditCardDetails.ExpirationDate.Value.Month;
                                cardInput.ExpirationYear = (short)SelectdCreditCardDetails.ExpirationDate.Value.Year;
                                // A saved card is not saved again.
                                cardInput.WantToSave = false;
                            }
                        }
                        // A PaymentInput is attached even when no card was resolved. In that case
                        // it stays empty apart from its defaults.
                        order.Payment = new PaymentInput();
                        // Casting the session value throws when "CustomerAddresses" is missing.
                        // Find returns null when BillingAddId matches no billing address, and then
                        // the billing fields are left unset.
                        Address BillingAddress = ((Addresses)Session["CustomerAddresses"]).BillingAddresses.Find(x => x.CustomerAddressId == obj.BillingAddId);
                        if (cardInput != null)
                        {
                            order.Payment.Amount = (decimal)total;
                            order.Payment.ReceiptType = cardInput.CreditCardType;
                            order.Payment.CurrencyCode = "USD";
                            // A new card sends the number as entered. A saved card sends only the
                            // last four characters of its partial number.
                            order.Payment.CreditCardNumber = (obj.CreditCardInfo != null) ? cardInput.CreditCardNumber : cardInput.CreditCardNumber.Substring(cardInput.CreditCardNumber.Length - 4);
                            order.Payment.ExpirationMonth = cardInput.ExpirationMonth;
                            order.Payment.ExpirationYear = cardInput.ExpirationYear;
                            order.Payment.NameOnCard = cardInput.NameOnCard;
                            // Cvv2 is filled only when the card came from CreditCardInfo. Saved
                            // cards built above never set it.
                            order.Payment.Cvv2 = cardInput.Cvv2;
                            // Tax and shipping go through float before decimal, so they carry
                            // float precision instead of the exact text value.
                            order.Payment.TotalTax = (decimal)Convert.ToSingle(obj.TotalTax);
                            order.Payment.TotalTotalShipping = (decimal)Convert.ToSingle(obj.TotalShipping);
                            if (BillingAddress != null)
                            {
                                order.Payment.BillingAddressStreet = BillingAddress.Address1;
                                order.Payment.BillingAddressCity = BillingAddress.City;
                                order.Payment.BillingAddressState = BillingAddress.State;
                                order.Payment.BillingAddressCountryCode = BillingAddress.CountryCode;
                                order.Payment.BillingAddressPostalCode = BillingAddress.PostalCode;
                                // The payment's BillSubCustomerId is always 0, even though the
                                // order's BillSubCustomerID uses the customer's own sub id.
                                order.Payment.BillMasterCustomerId = order.BillMasterCustomerID;
                                order.Payment.BillSubCustomerId = 0;
                            }
                        }
                    }
                    #endregion Order Obj
                    // CreateOrder runs whether or not a payment was resolved. Any exception from
                    // it reaches the catch below.
                    var addOrderObj = new OrderProvider().CreateOrder(order);
                    if (addOrderObj != null)
                    {
                        // A new HomeController instance is created only to call
                        // UpdateProductQuantities with the created order. This is skipped when
                        // CreateOrder returns null.
                        HomeController hc = new HomeController();
                        hc.UpdateProductQuantities(addOrderObj);
                    }
                    //Now clear the recent Ordersession value, so that recent order details will be pulled from server and will show correct message
                    System.Web.HttpContext.Current.Session["OrderHistory"] = null;
                    // Success is reported even when CreateOrder returned null. In that case
                    // Resource is null.
                    return Json(new { Success = true, Resource = addOrderObj }, JsonRequestBehavior.AllowGet);
                }
                // Reached only when the session cart is null.
                return Json(new { Success = false, Message = "No products found. Please try again!" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());

                // A provider exception whose message contains "(400) Bad Request." is replaced
                // with a generic retry message. Any other message is passed to the client
                // unchanged.
                if (ex.Message.Contains("(400) Bad Request."))
                {
                    return Json(new { Success = false, ErrorMessage = "Unable to place order Please try again!" }, JsonRequestBehavior.AllowGet);
                }
                return Json(new { Success = false, ErrorMessage = ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Fetch the Order Details on ThankYou page
        /// </summary>
        /// <returns></returns>
        public JsonResult GetOrderdeatils()
        {
            try
            {
                // Reads the order summary kept in session for the thank-you page.
                if (Session["OrderProducts"] != null)
                {
                    // The as cast yields null if the session value is some other type. Reading
                    // Products then throws, and the reply is "ADDED_FAIL".
                    OrderSummary order = Session["OrderProducts"] as OrderSummary;
                    // An order with no products counts as missing and gets the same
                    // "NO_DETAILS_FOUND" reply as an empty session.
                    if (order.Products.Count > 0)
                    {
                        return Json(order, JsonRequestBehavior.AllowGet);
                    }
                }
                return Json("NO_DETAILS_FOUND", JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("ADDED_FAIL", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Get the tax
        /// </summary>
        /// <returns></returns>
        public JsonResult GetTax(string ShippingId)
        {
            try
            {
                // A blank shipping code falls back to "UPS-G", the same default that
                // CreateOrderNew uses.
                if (string.IsNullOrEmpty(ShippingId))
                    ShippingId = "UPS-G";
                // The provider's tax result is returned as is.
                var result = new OrderProvider().GetTaxAmount(ShippingId);
                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("ADDED_FAIL", JsonRequestBehavior.AllowGet);
            }
        }



        //To get the countries list from project API
        public JsonResult GetCountries()
        {
            try
            {
                // Uses the application-wide "Countries" list when present. On a miss it asks the
                // provider but does not store the result back.
                if (HttpContext.Application["Countries"] != null)
                {
                    return Json(HttpContext.Application["Countries"], JsonRequestBehavior.AllowGet);
                }
                var result = new OrderProvider().GetCountries();
                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("ADDED_FAIL", JsonRequestBehavior.AllowGet);
            }

        }
        //To get the states list from project API
        public JsonResult GetStates(string countrycode)
        {
            try
            {
                // countrycode is passed through without a blank check or any normalising.
                var result = new OrderProvider().GetStates(countrycode);
                return Json(result, JsonRequestBehavior.AllowGet); ;
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("ADDED_FAIL", JsonRequestBehavior.AllowGet);
            }
        }

        //To get the ship via codes list from project API
        public JsonResult GetShipViaCodes()
        {
            try
            {
                // Same caching pattern as GetCountries, with the "ShipViaCodes" application key.
                if (HttpContext.Application["ShipViaCodes"] != null)
                {
                    return Json(HttpContext.Application["ShipViaCodes"], JsonRequestBehavior.AllowGet);
                }
                var result = new OrderProvider().GetShipViaCodes();
                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                // This action reports failure with its own string, "No Codes Received", not
                // "ADDED_FAIL".
                return Json("No Codes Received", JsonRequestBehavior.AllowGet);
            }
        }
        #endregion Public Functions

        #region Compose
        //To get the fields present in the compose of the product 
        public JsonResult ProductComposeFileds(string ProductName, string Group, string TemplateName)
        {
            try
            {
                // Only Group and TemplateName are sent to the provider. ProductName is accepted
                // but not forwarded.
                var result = new OrderProvider().ProductComposeFileds(Group, TemplateName);
                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("No Codes Received", JsonRequestBehavior.AllowGet);
            }
        }


        //To get the Perview URL for the Compose Preperation
        public JsonResult PreviewUrl(string GroupName, string TemplateName, string ComposeData, string PageNumber)
        {
            try
            {
                // PageNumber is parsed with Convert.ToInt32, so null becomes 0 and non-numeric
                // text throws, which gives the "No Codes Received" reply.
                var result = new OrderProvider().PreviewUrl(GroupName, TemplateName, ComposeData, Convert.ToInt32(PageNumber));
                return Json(result, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("No Codes Received", JsonRequestBehavior.AllowGet);
            }
        }

        //To get the Complete Page URL's of the composition
        public JsonResult GetPageURL(int CompositionID, int PageOrChunkNumber)
        {
            // No try/catch here, so a provider exception goes to the MVC pipeline instead of being
            // turned into a JSON sentinel.
            var result = new OrderProvider().GetPageURL(CompositionID, PageOrChunkNumber);
            return Json(result, JsonRequestBehavior.AllowGet);
        }
        #endregion Compose

        #region OrderHistory Page
        /// <summary>
        /// The order-history pages render their views with no model. Their data comes from the JSON
        /// actions below.
        /// </summary>
        public ActionResult OrderHistory()
        {
            return View();
        }

        public ActionResult DigitalDownloads()
        {
            return View();
        }
        public ActionResult OrderHistorySearch()
        {
            return View();
        }
        public ActionResult OrderInvoice()
        {
            return View();
        }

        //To get the Recent Order History 
        public JsonResult GetOrderHistory(int pageno, int pagesize)
        {
            try
            {
                // Without a signed-in customer the action returns JSON null.
                Customer customer = (Customer)System.Web.HttpContext.Current.Session["CustomerDetails"];
                if (customer != null)
                {
                    var customerId = customer.MasterCustomerId;
                    // GetProducts(null) is called first, and then the product list is read from
                    // the "products" cache entry through a second HomeController instance.
                    new HomeController().GetProducts(null);
                    var Products = new HomeController().Cache.Get("products");
                    // The as cast gives null if the cache entry is missing or of another type. The
                    // null-conditional lookup below then sends every product to the single-product
                    // fallback.
                    List<Product> productDetails = Products as List<Product>;
                    var orders = new OrderProvider().GetOrderHistroy(customerId, pageno, pagesize);
                    foreach (var order in orders)
                    {
                        if (order.Products != null)
                        {
                            foreach (var p in order.Products)
                            {
                                // Products are matched by ProductId to copy the image and
                                // discontinued flag onto each order line.
                                var prod = productDetails?.Where(x => x.ProductId == p.ProductID).FirstOrDefault();
                                if (prod != null)
                                {
                                    p.ProductImage = prod.ProductImage;
                                    p.Discontinued = prod.Discontinued;
                                }
                                else
                                {
                                    // Products missing from the cached list are loaded one at a
                                    // time through clsProductsBAL. This throws when a line's
                                    // ProductID is null, and that gives the "FAIL" reply.
                                    var prodObj = new clsProductsBAL().GetProducts(p.ProductID.Value);
                                    p.ProductImage = prodObj.ProductImage;
                                    p.Discontinued = prodObj.Discontinued;
                                }
                            }
                        }
                    }
                    // Replies with the provider's orders, enriched in place.
                    return Json(orders, JsonRequestBehavior.AllowGet);
                }
                return Json(null, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("FAIL", JsonRequestBehavior.AllowGet);
            }
        }

        //To get the Recent Searched Order History 
        public JsonResult GetSearchedOrderHistoryDetails(string searchWord, string searchType, int pageno, int pagesize)
        {
            try
            {
                Customer customer = (Customer)System.Web.HttpContext.Current.Session["CustomerDetails"];
                if (customer != null)
                {
                    var customerId = customer.MasterCustomerId;
                    new HomeController().GetProducts(null);
                    var Products = new HomeController().Cache.Get("products");
                    // Unlike GetOrderHistory, a missing product cache here returns JSON null
                    // instead of falling back to single-product lookups.
                    if (Products != null)
                    {
                        List<Product> productDetails = Products as List<Product>;
                        // searchWord and searchType go to the provider unchanged. Paging is passed
                        // through with no range checks.
                        var orders = new OrderProvider().GetSearchedOrderHistroy(searchWord, searchType, customerId, pageno, pagesize);
                        foreach (var order in orders)
                        {
                            if (order.Products != null)
                            {
                                foreach (var p in order.Products)
                                {
                                    // Lines whose product is not in the cached list keep whatever
                                    // image and discontinued values the provider returned.
                                    var prod = productDetails.Where(x => x.ProductId == p.ProductID).FirstOrDefault();
                                    if (prod != null)
                                    {
                                        p.ProductImage = prod.ProductImage;
                                        p.Discontinued = prod.Discontinued;
                                    }
                                }
                            }
                        }
                        return Json(orders, JsonRequestBehavior.AllowGet);
                    }
                    return Json(null, JsonRequestBehavior.AllowGet);
                }
                return Json(null, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("FAIL", JsonRequestBehavior.AllowGet);
            }
        }

        //get search by date result
        public JsonResult GetSearchedOrderHistoryDetailsByDates(string startDate, string endDate, int pageno, int pagesize)
        {
            try
            {
                Customer customer = (Customer)System.Web.HttpContext.Current.Session["CustomerDetails"];
                if (customer != null)
                {
                    var customerId = customer.MasterCustomerId;
                    new HomeController().GetProducts(null);
                    var Products = new HomeController().Cache.Get("products");
                    if (Products != null)
                    {
                        List<Product> productDetails = Products as List<Product>;
                        // Dates stay strings and are passed unchanged to the provider, which does
                        // any parsing.
                        var orders = new OrderProvider().GetSearchedOrderHistroyByDates(startDate, endDate, customerId, pageno, pagesize);
                        foreach (var order in orders)
                        {
                            if (order.Products != null)
                            {
                                foreach (var p in order.Products)
                                {
                                    // Same enrichment as the word search. Products missing from
                                    // the cache are left as the provider returned them.
                                    var prod = productDetails.Where(x => x.ProductId == p.ProductID).FirstOrDefault();
                                    if (prod != null)
                                    {
                                        p.ProductImage = prod.ProductImage;
                                        p.Discontinued = prod.Discontinued;
                                    }
                                }
                            }
                        }
                        return Json(orders, JsonRequestBehavior.AllowGet);
                    }
                    return Json(null, JsonRequestBehavior.AllowGet);
                }
                return Json(null, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("FAIL", JsonRequestBehavior.AllowGet);
            }
        }

        //To do reorder for an order
        public JsonResult OrderReOrder(string ordernumber, int pageno, int pagesize)
        {
            try
            {
                // Stays null unless one of the status rules below matches, and a null return is
                // then sent to the client.
                JsonResult json = null;
                // The counters are declared once, outside the order loop. When the search returns
                // more than one order, the counts build up across all of them.
                int discontinuedCount = 0, successCount = 0, stockLowCount = 0, membersonlyCount = 0, notFoundProductsCount = 0;
                Customer customer = (Customer)System.Web.HttpContext.Current.Session["CustomerDetails"];
                if (customer != null)
                {
                    var customerId = customer.MasterCustomerId;
                    new HomeController().GetProducts(null);
                    var Products = new HomeController().Cache.Get("products");
                    if (Products != null)
                    {
                        List<Product> productDetails = Products as List<Product>;
                        // Finds the order by number through the "OrderNo" search type, with the
                        // caller's paging.
                        var orders = new OrderProvider().GetOrderReOrder(ordernumber, "OrderNo", customerId, pageno, pagesize);

                        foreach (var order in orders)
                        {
                            if (order.Products != null)
                            {
                                // Products that pass the checks are collected first and only added
                                // to the cart after the whole order has been examined.
                                List<CartItem> cartItems = new List<CartItem>();
                                foreach (var p in order.Products)
                                {
                                    var productid = Convert.ToInt32(p.ProductID);
                                    var productquantity = Convert.ToInt32(p.Quantity);
                                    var from = "add";
                                    // Reordered items are always added with the "add" source and
                                    // the "UPS-G" ship via code, whatever the original order used.
                                    var shipviacode = "UPS-G";
                                    var prod = productDetails.Where(x => x.ProductId == p.ProductID).FirstOrDefault();
                                    bool skipProduct = false;
                                    // Each known product falls into at most one bucket, checked in
                                    // this order: discontinued, then member-only (only for
                                    // non-members), then stock below the ordered quantity.
                                    // Products missing from the cache count as not found.
                                    if (prod != null)
                                    {
                                        // Check for discontinued, membersonly and stocklow
                                        if (!prod.Discontinued)
                                        {
                                            if (prod.IsMemberOnly && !customer.IsMember)
                                            {
                                                skipProduct = true;
                                                membersonlyCount++;
                                            }
                                            else if (prod.StockAvailable < p.Quantity)
                                            {
                                                skipProduct = true;
                                                stockLowCount++;
                                            }
                                        }
                                        else
                                        {
                                            skipProduct = true;
                                            discontinuedCount++;
                                        }
                                        if (!skipProduct)
                                        {
                                            cartItems.Add(new CartItem() { ProductId = productid, ComposeID = "", From = from, Quantity = productquantity, shipviacode = shipviacode, StrCustomOrStandard = "" });
                                        }
                                    }
                                    else
                                    {
                                        notFoundProductsCount++;
                                    }
                                }
                                // Every surviving item came from a product in productDetails, so
                                // First always finds it. successCount only grows when the provider
                                // reports IsAdded.
                                foreach (CartItem item in cartItems)
                                {
                                    if (new OrderProvider().AddItemToCart(productDetails.First(x => x.ProductId == item.ProductId), item.shipviacode, item.Quantity).IsAdded)
                                        successCount++;
                                }
                            }
                            else
                                continue;
                            // Status precedence runs: all not found, then discontinued, then low
                            // stock, then member-only, then the success messages. For example,
                            // with 4 lines where 1 is discontinued and 3 are added, the reply is
                            // "SOME_PRODUCTS_DISCONTINUED". The stock and member-only messages
                            // require discontinuedCount to be 0.
                            if (notFoundProductsCount > 0 && notFoundProductsCount == order.Products.Count())
                                json = Json("NO_PRODUCTS_FOUND", JsonRequestBehavior.AllowGet);
                            else if (notFoundProductsCount != order.Products.Count())
                            {
                                if (discontinuedCount > 0 && discontinuedCount == order.Products.Count())
                                    json = Json("All_PRODUCTS_DISCONTINUED", JsonRequestBehavior.AllowGet);
                                else if (discontinuedCount > 0 && discontinuedCount != order.Products.Count())
                                    json = Json("SOME_PRODUCTS_DISCONTINUED", JsonRequestBehavior.AllowGet);
                                else if (discontinuedCount == 0 && stockLowCount > 0 && stockLowCount == order.Products.Count())
                                    json = Json("ALL_PRODUCTS_STOCK_LOW", JsonRequestBehavior.AllowGet);
                                else if (discontinuedCount == 0 && stockLowCount > 0)
                                    json = Json("SOME_PRODUCTS_STOCK_LOW", JsonRequestBehavior.AllowGet);
                                else if (discontinuedCount == 0 && membersonlyCount > 0 && membersonlyCount == order.Products.Count())
                                    json = Json("ALL_PRODUCTS_MEMBER_ONLY", JsonRequestBehavior.AllowGet);
                                else if (discontinuedCount == 0 && membersonlyCount > 0)
                                    json = Json("SOME_PRODUCTS_MEMBER_ONLY", JsonRequestBehavior.AllowGet);
                                else if (successCount > 0 && successCount == order.Products.Count())
                                    json = Json("ALL_ADDED_SUCCESSFULLY", JsonRequestBehavior.AllowGet);
                                else if (successCount > 0 && successCount != order.Products.Count())
                                    json = Json("SOME_ADDED_SUCCESSFULLY", JsonRequestBehavior.AllowGet);
                            }

                            // Overrides the earlier choice when some products were not found,
                            // nothing was added and at least one known product was skipped. The
                            // reply is then "NO_PRODUCTS_ADDED".
                            if (notFoundProductsCount > 0 && successCount == 0)
                            {
                                if (discontinuedCount > 0 || stockLowCount > 0 || membersonlyCount > 0)
                                    json = Json("NO_PRODUCTS_ADDED", JsonRequestBehavior.AllowGet);
                            }
                        }
                        // Returns null when no order was found or no rule matched, for example
                        // when some lines were not found and the rest were simply added.
                        return json;
                    }
                    return null;
                }
                return null;
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                // Errors return null, not a sentinel string, unlike the other history actions.
                return null;
            }
        }

        //To get the Recent Order Info By OrderNo and Orderdate  
        public JsonResult GetOrderInvoiceByOrNo(string ordernumber, DateTime? orderdate)
        {
            try
            {
                Customer customer = (Customer)System.Web.HttpContext.Current.Session["CustomerDetails"];
                if (customer != null)
                {
                    var customerId = customer.MasterCustomerId;
                    new HomeController().GetProducts(null);
                    var Products = new HomeController().Cache.Get("products");
                    if (Products != null)
                    {
                        List<Product> productDetails = Products as List<Product>;
                        // orderdate is optional and passed to the provider as a nullable value
                        // together with the order number and customer.
                        var order = new OrderProvider().GetOrderSummary(ordernumber, orderdate, customerId);
                        if (order != null)
                        {
                            // A non-null order with a null Products list throws here, and the
                            // reply is "FAIL".
                            foreach (var p in order.Products)
                            {
                                var prod = productDetails.Where(x => x.ProductId == p.ProductID).FirstOrDefault();
                                if (prod != null)
                                {
                                    p.ProductImage = prod.ProductImage;
                                    p.Discontinued = prod.Discontinued;
                                }
                            }
                        }
                        // An order without product lines is reported the same way as a missing
                        // order.
                        if (order != null && order.Products.Count > 0)
                        {
                            return Json(order, JsonRequestBehavior.AllowGet);
                        }
                    }
                }
                return Json("NO_DETAILS_FOUND", JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("FAIL", JsonRequestBehavior.AllowGet);
            }
        }

        //To get the ECD file links of the ordered products
        public JsonResult GetOrderedECDFileLinks()
        {
            try
            {
                Customer customer = (Customer)System.Web.HttpContext.Current.Session["CustomerDetails"];
                if (customer != null)
                {
                    var customerId = customer.MasterCustomerId;

                    new HomeController().GetProducts(null);
                    var Products = new HomeController().Cache.Get("products");
                    if (Products != null)
                    {
                        List<Product> productDetails = Products as List<Product>;
                        // Fetches the downloadable file records for the customer's orders. Each
                        // one is enriched with the cached product image only.
                        var orderedECDFiles = new OrderProvider().GetOrderedECDFileLinks(customerId);
                        if (orderedECDFiles != null)
                        {
                            foreach (var p in orderedECDFiles)
                            {
                                var prod = productDetails.Where(x => x.ProductId == p.ProductId).FirstOrDefault();
                                if (prod != null)
                                {
                                    p.ProductImage = prod.ProductImage;
                                }
                            }
                        }
                        // The list is returned even when it is null, which serializes as JSON
                        // null.
                        return Json(orderedECDFiles, JsonRequestBehavior.AllowGet);
                    }
                    return Json(null, JsonRequestBehavior.AllowGet);
                }
                return Json(null, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return Json("FAIL", JsonRequestBehavior.AllowGet);
            }
        }

        //To fetch the ECD file for the logged in user and keep it for the download
        public JsonResult DownloadAttachment(string filename, string prodid, string fileid, string ordernumber, string orderlinenumber)
        {
            try
            {
                // A null result throws on Length, and the exception is caught. An empty array
                // skips the branch. Both end in "Failed to get file!".
                byte[] fileData = new OrderProvider().DownLoadFile(filename, prodid, fileid, ordernumber, orderlinenumber);
                if (fileData.Length != 0)
                {
                    // The bytes are kept in TempData under "fileGuid" and the name under
                    // "filename". Download reads them on the next request.
                    TempData["fileGuid"] = fileData;
                    TempData["filename"] = filename;
                    return Json("Success", JsonRequestBehavior.AllowGet);
                }

            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
            }
            return Json("Failed to get file!", JsonRequestBehavior.AllowGet);
        }

        //To Increase ECD Downloads Count after the Download is Completed in the Order Session
        public JsonResult IncreaseECDCounterinOrderSession(string filename, string prodid, string fileid, string ordernumber, string orderlinenumber)
        {
            try
            {
                if (Session["OrderProducts"] != null)
                {
                    OrderSummary order = Session["OrderProducts"] as OrderSummary;
                    if (order.Products.Count > 0)
                    {
                        foreach (CartProduct cp in order.Products)
                        {
                            // fileid is parsed for each product. Non-numeric text throws, and the
                            // caught exception leads to "Failed to get file!". Every product line
                            // with that file id is counted.
                            if (cp.ECDFileId == Convert.ToInt64(fileid))
                            {
                                // For example, with 5 downloads allowed and a count of 2, the
                                // count becomes 3 and the remaining figure 2.
                                cp.ECDDownloadsCount = cp.ECDDownloadsCount + 1;
                                cp.ECDDownloadsRemaining = cp.ECDDownloadsAllowed - cp.ECDDownloadsCount;
                            }
                        }
                        // Writes the same summary object back under "OrderProducts", so later
                        // reads see the updated counts.
                        Session["OrderProducts"] = order;
                        return Json("Success", JsonRequestBehavior.AllowGet);
                    }
                }
                // Reached when the session has no summary or the summary has no products.
                return Json("NO_DETAILS_FOUND", JsonRequestBehavior.AllowGet);

            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Date :" + USDate + "" + Convert.ToChar(10) + "" + Convert.ToChar(13) + "" + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
            }
            return Json("Failed to get file!", JsonRequestBehavior.AllowGet);
        }

        //To Download the ECD FIle. 
        public ActionResult Download()
        {
            // TempData entries are removed once read and the request ends, so a second Download
            // call without a new DownloadAttachment returns EmptyResult.
            if (TempData["fileGuid"] != null)
            {
                Session["FileDownloaded"] = true; //This Session is only using to clear the loader on invoice page after download successful.
                string fileName = TempData["filename"] as string;
                byte[] data = TempData["fileGuid"] as byte[];
                // Sent as application/octet-stream under the stored file name, so the browser
                // treats the response as a plain file download.
                return File(data, "application/octet-stream", fileName);
            }
            else
            {
                return new EmptyResult();
            }
        }
        #endregion OrderHistory Page
    }
}
