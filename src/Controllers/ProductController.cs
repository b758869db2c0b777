/*
 * Serves the shop's product pages and the JSON endpoints behind them: product details, cart
 * changes, wish lists, favourites, reviews, session info and image upload. Page actions mostly
 * return a view and fill ViewBag from the product list held in the injected cache provider. JSON
 * actions call the business layer (clsProductsBAL) or the order and product providers, and answer
 * with either data or a fixed status string such as "SESSION_NULL" or "ADDED_FAIL". State passes
 * between requests through Session keys: "CustomerDetails", "token", "CustomerIsMember", "cart",
 * "ShoppingGUID" and "AddToCartProducts", plus the "AID" cookie that identifies a visitor who has
 * not signed in. Failures are written through AppLog and turned into a status reply instead of
 * being rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using App.BO;
using App.BAL;
using App.BAL.Providers;
using App.Common;
using Newtonsoft.Json;
using System.Text;
using CacheImplementation;
using System.Web.UI;
using System.Configuration;

namespace Shopping.Controllers
{
    /// <summary>
    /// One instance is created per request, so the fields below hold per-request values and are not
    /// shared between requests.
    /// </summary>
    public class ProductController : Controller
    {
        /// <summary>
        /// Reassigned with a fresh clsProductsBAL in each action that needs it, and never reused
        /// across actions.
        /// </summary>
        clsProductsBAL bal;
        /// <summary>
        /// Holds the product list under the key "products", which CategoryProduct and ViewProduct
        /// read and HomeController.GetProducts is called to refill.
        /// </summary>
        public ICacheProvider Cache { get; set; }
        /// <summary>
        /// The timestamp is taken once, when the controller is built, in the server's current
        /// culture format, and every error log line in this request shows that same value.
        /// </summary>
        private string USDate = DateTime.Now.ToString();

        /// <summary>
        /// A missing "AddLog" setting means false. A value that Convert.ToBoolean cannot parse
        /// throws while the controller is being constructed.
        /// </summary>
        bool addlog = ConfigurationManager.AppSettings["AddLog"] != null ? Convert.ToBoolean(ConfigurationManager.AppSettings["AddLog"]) : false;

        /// <summary>
        /// Its contents are written as an information entry in the finally block of
        /// AddProductToCart when addlog is on.
        /// </summary>
        StringBuilder sb = new StringBuilder();

        /// <summary>
        /// The parameterless constructor is the one MVC's default activator uses, and it chains to
        /// the injecting constructor with a DefaultCacheProvider.
        /// </summary>
        public ProductController()
            : this(new DefaultCacheProvider())
        {
        }
        /// <summary>
        /// Lets a caller supply its own cache provider, so the product lookups can run against any
        /// ICacheProvider.
        /// </summary>
        public ProductController(ICacheProvider cacheProvider)
        {
            Cache = cacheProvider;
        }

        public ActionResult ViewCart()
        {
            try
            {
                return View();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the category id from the "Id" query string and counts the cached products whose
        /// TopicCategoryIds string equals it exactly. A product listed under "3,7" therefore does
        /// not count for id "3". With no Id, or with an empty cache, the view is rendered without
        /// these ViewBag values.
        /// </summary>
        public ActionResult CategoryProduct()
        {
            if (Request.QueryString["Id"] != null)
            {
                ViewBag.CatID = Request.QueryString["Id"].ToString();

                List<Product> prod = Cache.Get("products") as List<Product>;

                if (prod != null)
                    ViewBag.CatIDCount = prod.Where(x => x.TopicCategoryIds == Convert.ToString(ViewBag.CatID)).Count();
            }
            return View();
        }
        /// <summary>
        /// Only the non-empty check uses the parameter. The token that is decrypted and stored is
        /// read again from the request's "ct" value.
        /// </summary>
        void AutoLogin(string ctToken)
        {
            if (!string.IsNullOrEmpty(ctToken))
            {
                string decqStr = Request["ct"];
                // The raw and decrypted tokens are both kept in session, under "ct" and "ctd",
                // before any check on whether decryption gave a result.
                string ctokenStr = new CustomerProvider().CustomerTokenDecrypt(decqStr);
                Session["ct"] = decqStr;
                Session["ctd"] = ctokenStr;
                if (!string.IsNullOrEmpty(ctokenStr))
                {
                    string customeridentify = new CustomerProvider().TIMSSCustomerIdentifierGet(ctokenStr);
                    if (!string.IsNullOrEmpty(customeridentify))
                    {
                        // The identifier is expected in the form "id|other". Only a split into
                        // exactly two parts is accepted, and the first part is the customer id
                        // used for the lookup below.
                        string[] customeridentifystr = customeridentify.Split(Convert.ToChar("|"));
                        if (customeridentifystr != null && customeridentifystr.Length == 2)
                        {
                            Customer cinfo = new CustomerProvider().GetCustomerInfo(customeridentifystr[0]);
                            if (cinfo == null)
                                return;
                            // A record type of "C" signs the visitor out entirely: the token is
                            // cleared, the session is emptied and abandoned, and the response is
                            // sent to /Account.
                            if (cinfo.RecordType == "C")
                            {
                                System.Web.HttpContext.Current.Session["token"] = null;
                                System.Web.HttpContext.Current.Session.Clear();
                                System.Web.HttpContext.Current.Session.Abandon();
                                Response.Redirect("/Account");
                                return;
                            }
                            // Reaching this point means signed in. "token" and "CustomerDetails"
                            // are the same keys that GetSessionInfo and the wish list checks read.
                            Session["token"] = ctokenStr;
                            Session["CustomerDetails"] = cinfo;
                       
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Renders a product page for the numeric route Id, which stays 0 if it does not parse. It
        /// signs the visitor in from a "ct" token when one is present, makes sure the product cache
        /// is filled, and sets the title, meta tags and a starting quantity for the view.
        /// </summary>
        public ActionResult ViewProduct()
        {
            long ProductId = 0;
            try
            {
                long.TryParse(Convert.ToString(RouteData.Values["Id"]), out ProductId);
                if (!string.IsNullOrEmpty(Request["ct"]))//For Universal signin
                {
                    string ctToken = Request["ct"];
                    Session["ct"] = ctToken;
                    // HomeController.LoginByCT works on this session. An empty result means the
                    // token could not be used, and a result of "C" sends the visitor to /Account.
                    string customerType = HomeController.LoginByCT(Session, ctToken);
                    if (string.IsNullOrEmpty(customerType))
                    {//ct expired.
                        // The redirect carries only the product id, so the "ct" value is dropped
                        // from the new request and this branch does not run a second time.
                        return RedirectToAction("ViewProduct", new { id = ProductId });
                    }
                    if (customerType == "C")
                    {
                        Response.Redirect("/Account");
                    }
                }
                List<Product> p = Cache.Get("products") as List<Product>;
                // An empty or missing cache is refilled through HomeController.GetProducts and
                // then read again. If it is still null, the method falls through to return null.
                if (p == null || !(p.Count > 0))
                {
                    HomeController ht = new HomeController();
                    ht.GetProducts(null);
                    p = Cache.Get("products") as List<Product>;
                }
                if (p != null)
                {
                    // When no cached product has this id, FirstOrDefault yields null and ToString
                    // throws. Control then moves to the catch block, which looks for a parent
                    // product to redirect to.
                    ViewBag.Title = p.Where(item => item.ProductId == ProductId).Select(item => item.ProductName).FirstOrDefault().ToString();
                    // "cart" is the list that GetCartDetails stores in session. Without it, or
                    // without a matching line, the quantity ends up as 0.
                    List<Cart> carts = (List<Cart>)Session["cart"];
                    if (carts != null)
                    {
                        ViewBag.Quantity = carts.Where(x => x.productID == ProductId).Select(x => x.Quantity).FirstOrDefault();
                    }
                    else
                    {
                        ViewBag.Quantity = 0;
                    }

                    // Convert.ToString turns a missing meta value into an empty string instead of
                    // throwing, unlike the title lookup above.
                    ViewBag.MetaTitle = Convert.ToString(p.Where(item => item.ProductId == ProductId).Select(item => item.TITLE_CONTENT).FirstOrDefault());
                    ViewBag.MetaKeyword = Convert.ToString(p.Where(item => item.ProductId == ProductId).Select(item => item.KEYWORDS_CONTENT).FirstOrDefault());
                    ViewBag.MetaDescription = Convert.ToString(p.Where(item => item.ProductId == ProductId).Select(item => item.DESCRIPTION_CONTENT).FirstOrDefault());

                    // A product not yet in the cart gets a starting quantity of 1. For example, a
                    // cart line of 3 stays 3, while no line at all gives 0 and then 1.
                    if (ViewBag.Quantity == 0)
                    {
                        ViewBag.Quantity = 1;
                    }

                    return View();
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                // For a positive id the business layer is asked for a parent product. If one
                // exists, the visitor is sent to the parent's page, with the requested id passed
                // as categoryId on the "ViewProductId" route.
                if (ProductId > 0)
                {
                    bal = new clsProductsBAL();
                    long ParentProduct = bal.GetParentProduct(ProductId);
                    if (ParentProduct > 0)
                    {
                        return RedirectToRoute("ViewProductId", new { action = "viewproduct", Id = ParentProduct, categoryId = ProductId });
                    }
                }
            }
            // Reached when the cache is still null after the refill, or when an error occurs and
            // no parent product is found.
            return null;
        }

        /// <summary>
        /// Returns the business layer's product record for the id as JSON. Any failure gives the
        /// string "ERROR_FAIL" instead.
        /// </summary>
        public JsonResult GetProductDetails(long ProductId)
        {
            try
            {
                bal = new clsProductsBAL();
                return Json(bal.GetProducts(ProductId), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return Json("ERROR_FAIL", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Takes a JSON array of CartItem objects and first merges them into a local list of Cart
        /// lines, checking stock and members-only rules. It then removes the existing server-side
        /// cart rows for every product named in the request and adds the merged lines back through
        /// OrderProvider. The reply is a status string, such as "ADDED_SUCCESSFULLY",
        /// "REMAINING_n", "OUTOF_QUANTITY", "PRODUCTMEMBER_ONLY" or "ADDED_FAIL".
        /// </summary>
        [HttpPost]
        public JsonResult AddProductToCart(string cItems)
        {
            try
            {
                // Cleared first, so the session only holds a list after a fully successful add
                // further down.
                Session["AddToCartProducts"] = null;
                // A returning visitor is recognised by the "AID" cookie. A new visitor gets a
                // fresh GUID in session and in a cookie that lasts one year, and that value keys
                // the cart rows of a visitor who is not signed in.
                if (ControllerContext.HttpContext.Request.Cookies.AllKeys.Contains("AID"))
                {
                    Session["ShoppingGUID"] = ControllerContext.HttpContext.Request.Cookies["AID"].Value;
                }
                else
                {
                    HttpCookie aCookie = new HttpCookie("AID");
                    Session["ShoppingGUID"] = Guid.NewGuid();
                    aCookie.Value = Session["ShoppingGUID"].ToString();
                    aCookie.Expires = DateTime.Now.AddYears(1);
                    ControllerContext.HttpContext.Response.Cookies.Add(aCookie);
                }
               
                // A null cItems throws here and ends in the outer catch with "ADDED_FAIL". An
                // empty string gets "NO_DATA_FOUND".
                if (cItems.Length > 0)
                {
                    var CartItems = JsonConvert.DeserializeObject<List<CartItem>>(cItems);
                    // The list starts empty on every call, so the merge and delete rules below
                    // only combine items from this one request. Rows already stored on the server
                    // are handled by the removal loop further down.
                    List<Cart> cartItems = new List<Cart>();
                    Customer ms = System.Web.HttpContext.Current.Session["CustomerDetails"] != null ? (Customer)System.Web.HttpContext.Current.Session["CustomerDetails"] : null;
                    string ShoppingGuid = System.Web.HttpContext.Current.Session["ShoppingGUID"] != null ? System.Web.HttpContext.Current.Session["ShoppingGUID"].ToString() : "";
                    
                    // The shipping code of the first item applies to the whole batch, with "UPS-G"
                    // when it is blank. An empty JSON array makes FirstOrDefault return null,
                    // which throws and ends in "ADDED_FAIL".
                    string shipviacode = CartItems.FirstOrDefault().shipviacode;

                    if (string.IsNullOrEmpty(shipviacode)) shipviacode = "UPS-G";

                    foreach (CartItem item in CartItems)
                    {
                        bal = new clsProductsBAL();
                        Product ProductInfo = bal.GetProducts(item.ProductId);

                        // "delete" drops any line for this product that was built earlier in the
                        // same batch. The product is still named in the removal loop below, so its
                        // stored row is removed as well.
                        if (item.From == "delete")
                        {
                            cartItems.RemoveAll(x => x.product.ProductId == item.ProductId);
                        }
                        else
                        {
                            Cart ProductIsExists = cartItems.Where(x => x.product.ProductId == item.ProductId).FirstOrDefault();
                            if (ProductIsExists != null)
                            {
                                // "update" replaces the quantity, and any other From value adds to
                                // it. For example, with 3 already in the batch and an incoming 4,
                                // an add gives 7 and an update gives 4.
                                int Quantity = item.From == "update" ? item.Quantity : item.Quantity + ProductIsExists.Quantity;
                                // The stock limit only applies to inventoried products that cannot
                                // be backordered.
                                if (ProductInfo.Inventoried && !ProductInfo.BackorderAvailable && Quantity > ProductInfo.StockAvailable)
                                {
                                    // The reply reports the stock left after the quantity already
                                    // in the batch. For example, stock of 5 with 3 already batched
                                    // and 7 requested gives "REMAINING_2".
                                    var QtyValue = "REMAINING_" + (ProductInfo.StockAvailable - ProductIsExists.Quantity);
                                    return Json(QtyValue, JsonRequestBehavior.AllowGet);
                                }
                                else
                                {
                                    ProductIsExists.Quantity = Quantity;
                                }
                            }
                            else
                            {
                                // Membership is counted only when the session value
                                // "CustomerIsMember" is exactly "1". Any other value, or no value,
                                // counts as a non-member.
                                int userMode = System.Web.HttpContext.Current.Session["CustomerIsMember"] != null && System.Web.HttpContext.Current.Session["CustomerIsMember"].ToString() == "1" ? 1 : 0;
                                bool customerIsMember = userMode == 1 ? true : false;
                                if (ProductInfo.IsMemberOnly && !customerIsMember)
                                {
                                    return Json("PRODUCTMEMBER_ONLY", JsonRequestBehavior.AllowGet);
                                }
                                if (ProductInfo.Inventoried && !ProductInfo.BackorderAvailable)
                                {
                                    if(item.Quantity > ProductInfo.StockAvailable)
                                        return Json("OUTOF_QUANTITY", JsonRequestBehavior.AllowGet);                                        
                                }
                                Cart addCart = new Cart();
                                addCart.product = ProductInfo;
                                addCart.Quantity = item.Quantity;
                                addCart.CustomOrStandard = item.StrCustomOrStandard;
                                addCart.ComposeFileUrl = item.ComposeID;
                                cartItems.Add(addCart);

                            }
                        }
                    }
                    // Each named product's existing row is removed before the re-add below, so an
                    // add replaces the stored quantity instead of stacking on top of it. Rows are
                    // keyed by the signed-in customer's master id, otherwise by the visitor GUID
                    // with the extra true flag.
                    foreach (CartItem item in CartItems)
                    {
                        // Customer has login
                        if (ms != null)
                        {
                            new OrderProvider().RemoveCartItems(ms.MasterCustomerId, item.ProductId);
                            
                            // A positive OriginalProductId also clears the row of that earlier
                            // product, so swapping one product for another leaves only the new one
                            // in the cart.
                            if (item.OriginalProductId > 0)
                            {
                                new OrderProvider().RemoveCartItems(ms.MasterCustomerId, item.OriginalProductId);
                            }
                        }
                        // user is online, but not login
                        else if (ShoppingGuid.Length > 0)
                        {
                            new OrderProvider().RemoveCartItems(ShoppingGuid, item.ProductId, true);
                           
                            if (item.OriginalProductId > 0)
                            {
                                new OrderProvider().RemoveCartItems(ShoppingGuid, item.OriginalProductId, true);
                            }
                        }
                    }
                    try
                    {
                        // Lines are added one by one, and the method returns at the first add that
                        // reports failure. Lines added before that point are not undone.
                        foreach (Cart item in cartItems)
                        {
                            ShoppingCartOperationResult IsAdded = new OrderProvider().AddItemToCart(item.product, shipviacode, item.Quantity);
                            if (IsAdded.IsAdded)
                            {
                                // The returned cart item id is stored on the line so that the
                                // session copy below matches the server row.
                                item.WebCartItemId = Convert.ToInt64(IsAdded.WebShoppingCartItemId);
                            }
                            else
                            {
                                return Json("Unable to Add Item. Please try again !", JsonRequestBehavior.AllowGet);
                            }
                        }
                        Session["AddToCartProducts"] = cartItems;
                    }
                    catch (Exception ex)
                    {
                        AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                        return Json("ADDED_FAIL", JsonRequestBehavior.AllowGet);
                    }
                    return Json("ADDED_SUCCESSFULLY", JsonRequestBehavior.AllowGet);
                }
                return Json("NO_DATA_FOUND", JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return Json("ADDED_FAIL", JsonRequestBehavior.AllowGet);
            }
            finally
            {
                // Runs after every return path of this method, including the early status replies.
                if (addlog)
                {
                    AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Info : AddItemToCart : ", AppLog.LogMessageType.Information, new Exception(sb.ToString()), this.GetType());
                }
            }
        }

        /// <summary>
        /// Loads the current shopping cart through OrderProvider and stores it in session as
        /// "cart", even when it is null or empty. ViewProduct reads that copy for its quantity. An
        /// empty cart is answered with "NO_DETAILS_FOUND".
        /// </summary>
        public JsonResult GetCartDetails()
        {
            List<Cart> list;
            var cartObject = new OrderProvider();
            list = cartObject.GetShoppingCart();
            Session["cart"] = list;

            if (list != null && list.Count>0)
            {
                return Json(list, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json("NO_DETAILS_FOUND", JsonRequestBehavior.AllowGet);
            }
        }

        public ActionResult orderConfirmation()
        {
            try
            {
                return View();
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return null;
            }
        }

        /// <summary>
        /// The CustomerID sent by the client must match the signed-in customer in session.
        /// Otherwise nothing is saved and the reply is "SESSION_NULL". The same check guards
        /// GetWishListItems and GetFavouriteItems.
        /// </summary>
        [HttpPost]
        public JsonResult SaveWishList(long ProductId, string CustomerID, int From)
        {
            try
            {
                if (Session["CustomerDetails"] == null || ((Customer)Session["CustomerDetails"]).MasterCustomerId != CustomerID)
                    return Json("SESSION_NULL", JsonRequestBehavior.AllowGet);
                bal = new clsProductsBAL();
                // The business layer's result is returned as it is. The meaning of From is left to
                // clsProductsBAL.SaveWishList.
                return Json(bal.SaveWishList(ProductId, CustomerID, From), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return Json("ADDED_FAIL", JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Returns the wish list for the customer id only when it matches the signed-in customer.
        /// On failure the exception message is sent back instead of a status code.
        /// </summary>
        public JsonResult GetWishListItems(string CustomerID)
        {
            try
            {
                if (Session["CustomerDetails"] == null || ((Customer)Session["CustomerDetails"]).MasterCustomerId != CustomerID)
                    return Json("SESSION_NULL", JsonRequestBehavior.AllowGet);
                bal = new clsProductsBAL();
                return Json(bal.GetWishListItems(CustomerID), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return Json(ex.Message, JsonRequestBehavior.AllowGet);
            }
        }
        public void GetData()
        {
            ProductProvider pp = new ProductProvider();
            pp.RetriveData(System.Web.HttpContext.Current);
        }
        public ActionResult WishList()
        {
            try
            {
                return View();
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return null;
            }
        }

        /// <summary>
        /// Answers with a one-element list describing the signed-in customer when both "token" and
        /// "CustomerDetails" are in session. In every other case without an exception, the session
        /// is emptied and abandoned and the reply is "error".
        /// </summary>
        public JsonResult GetSessionInfo()
        {
            try
            {// check if is login
                List<SessionInfo> userInfo = new List<SessionInfo>();
                if (System.Web.HttpContext.Current.Session["token"] != null)
                {
                    Customer customerDetails = (Customer)System.Web.HttpContext.Current.Session["CustomerDetails"];
                    if (customerDetails != null)
                    {
                        string masterId = string.Empty;
                        string customerName = string.Empty;
                        string token = string.Empty;
                        string customerIsMember = string.Empty;
                        string email = string.Empty;
                        masterId = customerDetails.MasterCustomerId;
                        email = customerDetails.Email;
                        // This reads "CustomerName" without a null check. If the value is missing,
                        // the exception path returns ex.Message and the session is left as it is.
                        customerName = System.Web.HttpContext.Current.Session["CustomerName"].ToString();
                        token = System.Web.HttpContext.Current.Session["token"].ToString();
                        // "2" is reported when no membership flag has been stored. This is
                        // separate from "1", which AddProductToCart treats as a member.
                        customerIsMember = System.Web.HttpContext.Current.Session["CustomerIsMember"] != null ? Convert.ToString(System.Web.HttpContext.Current.Session["CustomerIsMember"]) : "2";
                        userInfo.Add(new SessionInfo { Token = token, CustomerId = masterId, CustomerName = customerName, IsMember = customerIsMember, Email = email });
                        return Json(userInfo, JsonRequestBehavior.AllowGet);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());

                return Json(ex.Message, JsonRequestBehavior.AllowGet);
            }
            System.Web.HttpContext.Current.Session.Clear();
            System.Web.HttpContext.Current.Session.Abandon();
            return Json("error", JsonRequestBehavior.AllowGet);
        }

        public ActionResult Search()
        {

            return View();
        }

        /// <summary>
        /// Passes the product id to clsProductsBAL.GetUmbrellProducts and returns its result, or
        /// the exception message.
        /// </summary>
        public JsonResult GetUmbrellProducts(long ProductId)
        {
            try
            {
                bal = new clsProductsBAL();
                return Json(bal.GetUmbrellProducts(ProductId), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return Json(ex.Message, JsonRequestBehavior.AllowGet);
            }
        }

        public JsonResult GetSubProductDetails(long ProductId)
        {
            try
            {
                bal = new clsProductsBAL();
                return Json(bal.GetSubProductDetails(ProductId), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return Json(ex.Message, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Passes the numeric product id to clsProductsBAL.GetRelatedItems and returns its result
        /// as JSON.
        /// </summary>
        public JsonResult GetRelatedItems(int productid)
        {
            try
            {
                bal = new clsProductsBAL();

                return Json(bal.GetRelatedItems(productid), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return Json(ex.Message, JsonRequestBehavior.AllowGet);
            }
        }

        public JsonResult GetFavouriteItems(string masterid)
        {
            try
            {
                if (Session["CustomerDetails"] == null || ((Customer)Session["CustomerDetails"]).MasterCustomerId != masterid)
                    return Json("SESSION_NULL", JsonRequestBehavior.AllowGet);
                bal = new clsProductsBAL();

                return Json(bal.GetFavouriteItems(masterid), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return Json(ex.Message, JsonRequestBehavior.AllowGet);
            }

        }
        /// <summary>
        /// Without a signed-in customer, the removal is requested with an empty master id. How that
        /// case is handled is up to clsProductsBAL.RemoveFavouriteItem.
        /// </summary>
        public JsonResult RemoveFavouriteItem(string productid)
        {
            try
            {
                bal = new clsProductsBAL();
                string masterid = string.Empty;
                if (Session["CustomerDetails"] != null)
                {
                    masterid = ((Customer)Session["CustomerDetails"]).MasterCustomerId;
                }
                return Json(bal.RemoveFavouriteItem(productid, masterid), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return Json(ex.Message, JsonRequestBehavior.AllowGet);
            }
        }
        public ActionResult Favourites()
        {
            try
            {
                return View();
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return null;
            }
        }
        
        /// <summary>
        /// Recently viewed items are keyed by the caller's address from GetMyIP together with the
        /// current product id, so signed-in visitors and anonymous ones are treated the same.
        /// </summary>
        public JsonResult GetRecentlyViewedItems(int productid)
        {
            try
            {
                bal = new clsProductsBAL();
                string IPAddress = GetMyIP();
                return Json(bal.GetRecentlyViewedItems(IPAddress, productid), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return Json(ex.Message, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Prefers the X-Forwarded-For header that proxies add and falls back to the direct
        /// REMOTE_ADDR. The header can hold a comma-separated chain, which is returned unchanged.
        /// </summary>
        public string GetMyIP()
        {
            string strIpAddress = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (string.IsNullOrEmpty(strIpAddress))
            {
                strIpAddress = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            }

            return strIpAddress;
        }
        /// <summary>
        /// Sends the session's customer object, or a new empty Identity, to
        /// ProductProvider.FlagReview together with the fixed product id below. Any failure returns
        /// null.
        /// </summary>
        public JsonResult FlagReview()
        {
            try
            {
                var identity = new Identity();
                if (Session["CustomerDetails"] != null)
                {
                    identity = (Identity)Session["CustomerDetails"];
                }
                long ProductId = 2830599;
                var _productProvider = new ProductProvider();
                return Json(_productProvider.FlagReview(identity, ProductId), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {

                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return null;
            }
        }
        /// <summary>
        /// Builds an Identity from the signed-in customer, with the full name as "First Last".
        /// Without a session the Identity is left empty, and ProductProvider.CreateReview receives
        /// it as it is.
        /// </summary>
        public JsonResult CreateReview(string comments, int productId, short starRating)
        {
            try
            {
                var identity = new Identity();

                if (Session["CustomerDetails"] != null)
                {
                    var CustomerDetails = (Customer)Session["CustomerDetails"];
                    identity.MasterCustomerId = CustomerDetails.MasterCustomerId;
                    identity.SubCustomerId = CustomerDetails.SubCustomerId;
                    identity.CustomerName = CustomerDetails.FirstName + " " + CustomerDetails.LastName;
                    identity.CurrencyCode = CustomerDetails.CurrencyCodeString;
                }
                var _productProvider = new ProductProvider();
                return Json(_productProvider.CreateReview(identity, comments, productId, starRating), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {

                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return null;
            }
        }
        /// <summary>
        /// A missing sort falls back to the name of ProductRatingSorting.Recent. The total count
        /// and average rating that the provider returns through out parameters are not included in
        /// the reply.
        /// </summary>
        public JsonResult GetReviews(string productId, int pageSize, int startIndex, string sort = null)
        {
            try
            {
                sort = sort == null ? ProductRatingSorting.Recent.ToString() : sort;
                int totalCount;
                decimal avgRating;
                var _productProvider = new ProductProvider();
                return Json(_productProvider.GetReviews(productId, pageSize, startIndex, sort, out totalCount, out avgRating), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {

                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return null;
            }
        }
        /// <summary>
        /// A signed-in customer can always pass comments. An anonymous caller reaches the business
        /// layer only when comments are empty, and otherwise gets "SESSION_NULL". Both calls pass
        /// an empty string as the last argument.
        /// </summary>
        public JsonResult GetProductReviews(string comments, int productId, short starRating)
        {
            try
            {
                var customer = new Identity();
                if (Session["CustomerDetails"] != null)
                {
                    var CustomerDetails = (Customer)Session["CustomerDetails"];
                    customer.MasterCustomerId = CustomerDetails.MasterCustomerId;
                    customer.SubCustomerId = CustomerDetails.SubCustomerId;
                    customer.CustomerName = CustomerDetails.FirstName + " " + CustomerDetails.LastName;
                    customer.CurrencyCode = CustomerDetails.CurrencyCodeString;
                    var reviewProvider = new clsProductsBAL();
                    return Json(reviewProvider.GetProductReviews(customer, comments, productId, starRating, ""), JsonRequestBehavior.AllowGet);
                }
                else
                {
                    if (string.IsNullOrEmpty(comments))
                    {
                        var reviewProvider = new clsProductsBAL();
                        return Json(reviewProvider.GetProductReviews(customer, comments, productId, starRating, ""), JsonRequestBehavior.AllowGet);
                    }
                    return Json("SESSION_NULL", JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Date :" + USDate + Convert.ToChar(10).ToString() + Convert.ToChar(13).ToString() + "Error : ", AppLog.LogMessageType.Error, ex, this.GetType());
                return Json("ERROR_FAIL", JsonRequestBehavior.AllowGet);
            }

        }
        /// <summary>
        /// The shape of each element in the cItems JSON array that AddProductToCart deserializes.
        /// </summary>
        public class CartItem
        {
            public long ProductId { get; set; }
            public int Quantity { get; set; }
            /// <summary>
            /// AddProductToCart treats "delete" and "update" specially. Any other value, including
            /// null, means the quantity is added.
            /// </summary>
            public string From { get; set; }
            public string StrCustomOrStandard { get; set; }
            /// <summary>
            /// Copied into the cart line's ComposeFileUrl.
            /// </summary>
            public string ComposeID { get; set; }
            public string shipviacode { get; set; }
            /// <summary>
            /// When greater than 0, the stored cart row for this product is removed along with the
            /// row for ProductId.
            /// </summary>
            public long OriginalProductId { get; set; }

        }
        public ActionResult FeaturedProducts()
        {
            return View();
        }
        /// <summary>
        /// Saves the posted "MyImages" file under ~/Upload/ with a new GUID name and the original
        /// extension. It returns that name, or an empty string when nothing is saved.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult UploadFile()
        {
            string fileName = String.Empty;
            string filePath = String.Empty;
            if (HttpContext.Request.Files.AllKeys.Any())
            {
                var pic = System.Web.HttpContext.Current.Request.Files["MyImages"];
                // The extension is lowercased only for this check. A name such as "photo.JPG" is
                // accepted and saved with ".JPG" as it was sent.
                if (pic.ContentLength > 0 && new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" }.Contains(Path.GetExtension(pic.FileName).ToLowerInvariant()))
                {
                    var _ext = Path.GetExtension(pic.FileName);

                    fileName = Guid.NewGuid().ToString();

                    var _comPath = Server.MapPath("~/Upload/") + fileName + _ext;

                    fileName += _ext;
                    ViewBag.Msg = _comPath;
                    filePath = _comPath;
                    pic.SaveAs(filePath);
                }
            }

            return Json(fileName, JsonRequestBehavior.AllowGet);
        }
    }
}
