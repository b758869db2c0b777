/*
 * Serves the storefront pages and the data behind them, and sets up the shopper's session. Product
 * and item lists come from clsProductsBAL and are kept in the shared cache under "products" and
 * "items" for 20 units. GetProducts stores only unfiltered results, GetFilterProducts reuses or
 * refills that entry, and UpdateProductQuantities edits the cached objects in place. Home and
 * Index give each browser an AID cookie whose value becomes Session["ShoppingGUID"]. When a ct
 * value arrives, LoginByCT turns it into a logged-in customer kept in session. Logout expires the
 * cookies and ends the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.Security;
using App.BAL;
using App.BO;
using App.Common;
using CacheImplementation;
using Shopping.Filters;
using Newtonsoft.Json;
using System.Configuration;
using System.Text;
using App.BAL.Providers;

namespace Shopping.Controllers
{
    public class HomeController : Controller
    {
        public ICacheProvider Cache { get; set; }

        public HomeController() : this(new DefaultCacheProvider()) { }

        /// <summary>
        /// Assigned afresh at the start of each data action, so it carries nothing between calls.
        /// </summary>
        clsProductsBAL bal;
        /// <summary>
        /// Set when the controller is constructed and used only as the date in error log entries.
        /// </summary>
        string USDate = DateTime.Now.ToString();
        public HomeController(ICacheProvider cacheProvider)
        {
            this.Cache = cacheProvider;
        }

        // GET: HomeController
        public JsonResult GetItems()
        {
            try
            {
                bal = new clsProductsBAL();
                Items item = null;
                // On a miss the items are loaded from the business layer and stored for 20 of the
                // provider's time units, so calls within that window skip the load.
                if (Cache.Get("items") == null)
                {
                    item = bal.GetItems();
                    Cache.Set("items", item, 20);
                    return Json(item, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    // The as-cast gives null if the stored object is not an Items, and the
                    // response is then a JSON null.
                    item = Cache.Get("items") as Items;
                    return Json(item, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }

        }


        // GET: HomeController
        [CheckSessionFilter]
        public ContentResult GetProducts(string SelectedItems)
        {
            try
            {
                string jsonProdString = "";
                // The database is queried whenever filters are given or nothing is cached. Only an
                // empty SelectedItems with a cached list is answered from the cache.
                if (!string.IsNullOrEmpty(SelectedItems) || Cache.Get("products") == null || Cache.Get("products") == "null")
                {
                    string condition = "";
                    if (!string.IsNullOrEmpty(SelectedItems))
                    {
                        // Groups are joined with OR by default. If the text contains Search
                        // anywhere, every group and every search word is joined with AND instead.
                        string strOp = "OR";
                        if (SelectedItems.Contains("Search"))
                        {
                            strOp = "AND";
                        }
                        // SelectedItems is a '$'-separated list of key:values groups. For example,
                        // "format:1,2$category:5" builds " prodfrmt.FormatID in(1,2) OR
                        // prodCat.CategoryID in(5) OR", and the trailing OR is cut off below.
                        string[] selItems = SelectedItems.Split('$');
                        foreach (string item in selItems)
                        {
                            if (!string.IsNullOrEmpty(item))
                            {
                                string[] arrItem = item.Split(':');
                                if (arrItem[0] == "format")
                                {
                                    // Only all-digit ids survive, so "1,x,,3" becomes "1,3". If
                                    // none survive, no clause is added for this group.
                                    string[] strFilterFrm = arrItem[1].Split(',').Where(x => !string.IsNullOrEmpty(x.ToString()) && x.All(char.IsDigit)).ToArray<string>();
                                    string FormatSelVal = string.Join(",", strFilterFrm);
                                    if (!string.IsNullOrEmpty(FormatSelVal))
                                    {
                                        condition += " prodfrmt.FormatID in(" + FormatSelVal + ") " + strOp;
                                    }
                                }
                                else if (arrItem[0] == "category")
                                {
                                    string[] strFilterCat = arrItem[1].Split(',').Where(x => !string.IsNullOrEmpty(x.ToString()) && x.All(char.IsDigit)).ToArray<string>();
                                    string CatSelVal = string.Join(",", strFilterCat);
                                    if (!string.IsNullOrEmpty(CatSelVal))
                                    {
                                        condition += " prodCat.CategoryID in(" + CatSelVal + ") " + strOp;
                                    }
                                }
                                else if (arrItem[0] == "topic")
                                {
                                    string[] strFilterTop = arrItem[1].Split(',').Where(x => !string.IsNullOrEmpty(x.ToString()) && x.All(char.IsDigit)).ToArray<string>();
                                    string topSelVal = string.Join(",", strFilterTop);
                                    if (!string.IsNullOrEmpty(topSelVal))
                                    {
                                        condition += " prodtopic.TopicID in(" + topSelVal + ") " + strOp;
                                    }
                                }
                                else if (arrItem[0] == "Search")
                                {
                                    string strFilterSearch = "";
                                    // Each non-empty space-separated word becomes its own name
                                    // pattern with single quotes doubled. For example, "heart
                                    // care" gives two like clauses, each followed by strOp.
                                    string[] strFilterWord = arrItem[1].Split(' ').Where(x => !string.IsNullOrEmpty(x.ToString())).ToArray<string>();
                                    foreach (string strWord in strFilterWord)
                                    {
                                        strFilterSearch += " product.Name like '%" + strWord.Replace("'", "''") + "%' " + strOp;
                                    }
                                    condition = condition + strFilterSearch;
                                }
                            }
                        }
                        // Removes the operator left after the last clause. strOp is fixed for the
                        // request, so at most one of these two checks applies, and an empty
                        // condition matches neither.
                        if (condition.EndsWith("OR"))
                        {
                            condition = condition.Substring(0, condition.Length - 2);
                        }
                        if (condition.EndsWith("AND"))
                        {
                            condition = condition.Substring(0, condition.Length - 3);
                        }
                    }

                    bal = new clsProductsBAL();
                    // Every query is limited to the subsystems listed in the SubsystemKeys
                    // setting, each in quotes, so "A,B" gives 'A','B'. A missing setting makes
                    // Split throw, and the action returns null.
                    string[] subsystemKeys = ConfigurationManager.AppSettings["SubsystemKeys"].Split(',');
                    string result = string.Empty;
                    for (int i = 0; i < subsystemKeys.Length; i++)
                    {
                        if (string.IsNullOrEmpty(result))
                            result = "'" + subsystemKeys[i] + "'";
                        else
                            result = result + ",'" + subsystemKeys[i] + "'";
                    }
                    // With filters the result is " (filters) AND  product.SubSystem in ('A','B')".
                    // The parentheses keep the OR groups from binding past the subsystem test.
                    if (!string.IsNullOrEmpty(condition) && !string.IsNullOrEmpty(result))
                        condition = " (" + condition + ") AND  product.SubSystem in (" + result + ")";
                    else if (!string.IsNullOrEmpty(result))
                        condition = " product.SubSystem in (" + result + ")";

                    // The length limit is raised to int.MaxValue so a large product list does not
                    // exceed the serializer's default. The JSON is returned as plain content
                    // rather than through Json().
                    var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 100 };
                    List<Product> prodList = bal.GetProducts(condition);
                    jsonProdString = serializer.Serialize(prodList);
                    // Only unfiltered results are cached, so the "products" entry holds the whole
                    // subsystem catalogue that GetFilterProducts and UpdateProductQuantities work
                    // on.
                    if (string.IsNullOrEmpty(SelectedItems))
                        Cache.Set("products", prodList, 20);

                }
                else
                {
                    // Cache hit for an unfiltered request: the stored list is serialized without
                    // querying.
                    List<Product> prodList = Cache.Get("products") as List<Product>;
                    var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 100 };
                    jsonProdString = serializer.Serialize(prodList);
                }
                return Content(jsonProdString);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());

                return null;
            }

        }

        [CheckSessionFilter]
        public ContentResult GetFilterProducts(string CatID)
        {
            try
            {
                string jsonProdString = "";
                List<Product> Products = null;
                if (Cache.Get("products") == null || Cache.Get("products") == "null")
                {
                    // Calling GetProducts with an empty string reruns the unfiltered load, which
                    // fills the cache as a side effect. Its returned content is discarded, and the
                    // list is read back from the cache.
                    GetProducts("");
                    Products = Cache.Get("products") as List<Product>;
                }
                else
                {
                    Products = Cache.Get("products") as List<Product>;
                }
                // Matches by exact string equality on Categories, so CatID must equal a product's
                // whole Categories value.
                List<Product> prodFilter = Products.Where(x => x.Categories == CatID).ToList();
                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 100 };
                jsonProdString = serializer.Serialize(prodFilter);
                return Content(jsonProdString);
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());

                return null;
            }
        }

        /// <summary>
        /// NonAction keeps MVC from routing requests here, so it runs only when code calls it
        /// directly. It subtracts each ordered quantity from the matching cached product's
        /// StockAvailable, changing the cached objects themselves. It returns true in every case,
        /// including an empty cache and a swallowed error.
        /// </summary>
        [NonAction]
        public bool UpdateProductQuantities(OrderSummary summary)
        {
            try
            {
                if (Cache.Get("products") != null)
                {
                    List<Product> Products = Cache.Get("products") as List<Product>;
                    if (Products != null && Products.Count > 0)
                    {
                        if (summary != null && summary.Products != null && summary.Products.Count > 0)
                        {
                            // Locks the list object taken from the cache, so two calls holding the
                            // same instance do not interleave their subtractions.
                            lock (Products)
                            {
                                for (int i = 0; i < summary.Products.Count; i++)
                                {
                                    // For example, stock 10 and an ordered Quantity of 3 leave 7.
                                    // Ordered products that are not in the cached list are
                                    // skipped. A null Quantity throws at .Value, and the empty
                                    // catch swallows the exception.
                                    var product = Products.Where(x => x.ProductId == summary.Products[i].ProductID).FirstOrDefault();
                                    if (product != null)
                                        product.StockAvailable = product.StockAvailable - summary.Products[i].Quantity.Value;
                                }
                            }
                            // Setting the entry again restarts its 20-unit lifetime with the
                            // updated list.
                            Cache.Set("products", Products, 20);
                        }
                    }                    
                }
            }
            catch(Exception ex)
            {

            }
            return true;
        }

        /// <summary>
        /// Shares its logic with Index. It stores ct in session, ties the browser to a shopping
        /// GUID, then attempts a token login.
        /// </summary>
        public ActionResult Home()
        {
            try
            {
                if (Request["ct"] != null)
                    Session["ct"] = Request["ct"];

                // An existing AID cookie keeps the same shopping GUID across visits. Otherwise a
                // new GUID is stored in session and in a cookie that expires after one year. In
                // that case the session holds a Guid object rather than a string.
                if (ControllerContext.HttpContext.Request.Cookies.AllKeys.Contains("AID"))
                {
                    Session["ShoppingGUID"] = ControllerContext.HttpContext.Request.Cookies["AID"].Value;
                }
                else
                {
                    HttpCookie cookie = new HttpCookie("AID");
                    Session["ShoppingGUID"] = Guid.NewGuid();
                    cookie.Value = Session["ShoppingGUID"].ToString();
                    cookie.Expires = DateTime.Now.AddYears(1);
                    ControllerContext.HttpContext.Response.Cookies.Add(cookie);
                }

                if (!string.IsNullOrEmpty(Request["ct"]))
                {
                    string CT = Request["ct"];
                    Session["ct"] = CT;
                    // An empty record type sends the visitor to Index. Record type C has already
                    // had its session abandoned and goes to /Account. Any other type falls through
                    // to the view.
                    string recordtype = LoginByCT(Session, CT);
                    if (string.IsNullOrEmpty(recordtype))
                    {
                        return RedirectToAction("Index");
                    }
                    else if (recordtype.ToString() == "C")
                    {
                        Response.Redirect("/Account");
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());

                return null;
            }
            return View();
        }
        /// <summary>
        /// Same steps as Home. The redirect to Index when LoginByCT returns empty does not carry
        /// ct, so the second pass only sets up the GUID and renders the view.
        /// </summary>
        public ActionResult Index()
        {
            try
            {
                if (Request["ct"] != null)
                    Session["ct"] = Request["ct"];

                if (ControllerContext.HttpContext.Request.Cookies.AllKeys.Contains("AID"))
                {
                    Session["ShoppingGUID"] = ControllerContext.HttpContext.Request.Cookies["AID"].Value;
                }
                else
                {
                    HttpCookie cookie = new HttpCookie("AID");
                    Session["ShoppingGUID"] = Guid.NewGuid();
                    cookie.Value = Session["ShoppingGUID"].ToString();
                    cookie.Expires = DateTime.Now.AddYears(1);
                    ControllerContext.HttpContext.Response.Cookies.Add(cookie);
                }

                if (!string.IsNullOrEmpty(Request["ct"]))
                {
                    string CT = Request["ct"];
                    Session["ct"] = CT;
                    string recordtype = LoginByCT(Session, CT);
                    if (string.IsNullOrEmpty(recordtype))
                    {
                        return RedirectToAction("Index");
                    }
                    else if (recordtype.ToString() == "C")
                    {
                        Response.Redirect("/Account");
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());

                return null;
            }
            return View();
        }

        /// <summary>
        /// Resolves ct to a customer in three steps: decrypt it to a token, look up an identifier
        /// string that must split on '|' into exactly two parts, and fetch the customer by the
        /// first part. It returns "" if any step yields nothing and "C" after ending the session
        /// for that record type. Otherwise it returns the record type after saving the token and
        /// customer in session.
        /// </summary>
        public static string LoginByCT(HttpSessionStateBase Session,string ct)
        {
            string Token = new CustomerProvider().CustomerTokenDecrypt(ct);

            if (!string.IsNullOrEmpty(Token))
            {
                string strSSOAccountIds = new CustomerProvider().TIMSSCustomerIdentifierGet(Token);
                if (!string.IsNullOrEmpty(strSSOAccountIds))
                {
                    string[] arrayTIMSSAccountIDs = strSSOAccountIds.Split('|');

                    if (arrayTIMSSAccountIDs != null && arrayTIMSSAccountIDs.Length == 2)
                    {
                        Customer cus = new CustomerProvider().GetCustomerInfo(arrayTIMSSAccountIDs[0]);
                        if (cus == null)
                            return "";

                        if (cus != null && cus.RecordType == "C")
                        {
                            // Record type C gets no session data. The session is cleared and
                            // abandoned before the "C" result reaches the caller, which redirects
                            // to /Account.
                            Session.Clear();
                            Session.Abandon();
                            return "C";
                        }
                        // token is the session key that CheckSessionFilter looks for.
                        Session["token"] = Token;
                        Session["CustomerDetails"] = cus;

                        //merge notepad changes
                        if (Session["AddToCartProducts"] != null)
                        {
                            // Cart lines collected before login are moved: all their web cart ids
                            // are removed first, then each product is added again and the new id
                            // is written back into the same session list objects.
                            List<Cart> lstCart = (List<Cart>)Session["AddToCartProducts"];
                            List<long> lstcw = new List<long>(); ;
                            foreach (var item in lstCart)
                            {
                                lstcw.Add(item.WebCartItemId);
                            }
                            new OrderProvider().RemoveShoppingCartItems(lstcw, true);

                            foreach (var item in lstCart)
                            {
                                Cart cart = new Cart();
                                cart.product = item.product;
                                cart.Quantity = item.Quantity;
                                cart.WebCartItemId = Convert.ToInt64(new OrderProvider().AddItemToCart(item.product, item.Quantity).WebShoppingCartItemId);
                                item.WebCartItemId = cart.WebCartItemId;
                            }
                        }

                        return cus.RecordType;
                    }
                }
            }
            return "";
        }

        // GET: HomeController
        public JsonResult GetFeaturedProduct()
        {
            try
            {
                // Featured products are kept per session rather than in the shared cache, so each
                // session fetches them once.
                if (Session["FeatureProducts"] != null)
                {
                    return Json(Session["FeatureProducts"], JsonRequestBehavior.AllowGet);
                }
                else
                {
                    object featureProducts = new OrderProvider().GetFeaturedProduct();
                    Session["FeatureProducts"] = featureProducts;
                    return Json(featureProducts, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());

                return null;
            }
        }

        /// <summary>
        /// Clears any buffered output and sets cross-origin headers for the listed methods and
        /// headers. The max age lets a browser reuse the preflight answer for 1728000 seconds,
        /// which is 20 days.
        /// </summary>
        void CORS()
        {
            Response.Clear();
            Response.ContentType = "application/javascript";
            Response.AppendHeader("Access-Control-Allow-Origin", "*");
            Response.AppendHeader("Access-Control-Allow-Headers", "content-type, Encoding, authorization, XMLHttpRequest");
            Response.AppendHeader("Access-Control-Allow-Methods", "POST,GET,OPTIONS");
            Response.AppendHeader("Access-Control-Max-Age", "1728000");
        }
        public ActionResult Logout()
        {
            CORS();
            // Each cookie the request sent, including AID, is sent back with yesterday's expiry so
            // the browser drops it. Cookies that were not sent with this request are untouched.
            string[] allCookies = Request.Cookies.AllKeys;
            foreach (var cookie in allCookies)
            {
                Response.Cookies[cookie].Expires = DateTime.Now.AddDays(-1);
            }            
            Session["token"] = null;
            Session.Clear();
            Session.Abandon();
            return View();
        }

        public ActionResult AboutUs()
        {
            return View();
        }

        public ActionResult VRMSProductQuestionaire()
        {
            return View();
        }
    }
}
