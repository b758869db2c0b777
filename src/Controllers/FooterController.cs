/*
 * Serves the static footer pages, with each action rendering the view of the same name. The
 * parameterless constructor chains to the second one with a DefaultCacheProvider, so MVC can build
 * the controller while a provider can still be injected. None of these actions reads the provider.
 * Every action wraps rendering in the same try/catch, which logs the exception through AppLog with
 * a timestamp and returns null.
 */
using System;
using System.Web;
using System.Web.Mvc;
using App.BAL;
using CacheImplementation;

namespace Shopping.Controllers
{
    public class FooterController : Controller
    {
        public ICacheProvider Cache
        {
            get;
            set;
        }

        public FooterController() : this(new DefaultCacheProvider())
        {
        }
        /// <summary>
        /// Captured once when the controller instance is created, so the logged date is the time
        /// the controller was built rather than the moment of the error.
        /// </summary>
        string USDate = DateTime.Now.ToString();
        public FooterController(ICacheProvider cacheProvider)
        {
            this.Cache = cacheProvider;
        }


        // GET: Footer
        public ActionResult CustomerService()
        {
            try
            {
                return View();
            }
            catch (Exception ex)
            {
                // The char 10 and 13 pairs put the date and the error label on their own lines in
                // the log entry. Returning null makes MVC send an empty result instead of
                // rendering a page.
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        // GET: Footer
        public ActionResult ShippingAndDelivery()
        {
            try
            {
                return View();
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        // GET: Footer
        public ActionResult ProductsAndPolicy()
        {
            try
            {
                return View();
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

        // GET: Footer
        public ActionResult FAQ()
        {
            try
            {
                return View();
            }
            catch (Exception ex)
            {
                AppLog.Write(Convert.ToChar(10).ToString() + Convert.ToChar(13) + "Date :" + USDate + Convert.ToChar(10) + Convert.ToChar(13) + "Error : ", AppLog.LogMessageType.Error, ex, GetType());
                return null;
            }
        }

      
    }
}
