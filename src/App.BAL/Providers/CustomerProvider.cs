/*
 * Wraps the single sign-on service and the customer records service for the web app. Sign-on
 * operations go through CallSSO as GET requests carrying the vendor credentials and a token, and
 * each trimmed text reply is interpreted by its caller. The customer methods read or write records
 * through AmsService and then refresh the copies kept in the current HTTP session, so they need a
 * live request with session state.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using App.BO;

namespace App.BAL.Providers
{
    public class CustomerProvider
    {
        /// <summary>
        /// Read once per instance from app settings; CallSSO appends the operation name straight
        /// onto this value, so it must already end with the path separator the service expects.
        /// </summary>
        private string SSOWebReferenceURL = ConfigurationManager.AppSettings["SSOWebReferenceURL"];
        private string VendorUserName = ConfigurationManager.AppSettings["VendorUsername"];
        private string VendorPassword = ConfigurationManager.AppSettings["VendorPassword"];

        /// <summary>
        /// The sign-in page's URL: the vendor identifier and a vendor token that carries the back URL,
        /// encrypted with the vendor block (AES, key from the block's hex digits, IV first).
        /// </summary>
        public string GetSSORedirectURL(string ssoLoginURL, string encodedBackURL, string vendorPassword, string vendorBlock, string vendorIdentifier, string vendorUserName)
        {
            // The back URL goes in as given, so it should already be URL-encoded.
            byte[] plain = Encoding.UTF8.GetBytes(vendorPassword + "|" + encodedBackURL);
            using (Aes aes = Aes.Create())
            {
                // AES accepts only 16, 24 or 32 byte keys, so the block must have 32, 48 or 64 hex
                // digits; any other length throws here.
                aes.Key = HexToBytes(vendorBlock);
                // A fresh random IV each call makes the token differ every time for the same
                // input.
                aes.GenerateIV();
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                // Uppercase hex with no separators, so it needs no URL encoding. With a 16-byte IV
                // and padded cipher blocks of 16 bytes, a 20-byte plaintext gives 16 + 32 bytes,
                // which is 96 hex digits.
                string token = BitConverter.ToString(aes.IV.Concat(cipher).ToArray()).Replace("-", "");
                return ssoLoginURL + "?vi=" + HttpUtility.UrlEncode(vendorIdentifier) + "&vt=" + token;
            }
        }

        private static byte[] HexToBytes(string hex)
        {
            // Integer halving drops a trailing odd digit, so "ABC" yields one byte; a non-hex pair
            // throws FormatException.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        private string CallSSO(string operation, string vendorUserName, string vendorPassword, string customerToken)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // Every value is URL-encoded. HTTP failures surface as WebException, and the reply
                // is trimmed so callers can compare it exactly.
                return client.DownloadString(SSOWebReferenceURL + operation + "?vendorUsername=" + HttpUtility.UrlEncode(vendorUserName)
                    + "&vendorPassword=" + HttpUtility.UrlEncode(vendorPassword) + "&customerToken=" + HttpUtility.UrlEncode(customerToken)).Trim();
            }
        }

        /// <summary>The customer token behind a ct, or empty when the ct is unknown or ended.</summary>
        public string CustomerTokenDecrypt(string ct)
        {
            return CallSSO("CustomerTokenDecrypt", VendorUserName, VendorPassword, ct);
        }

        /// <summary>"master id|sub id" of the customer a token belongs to, or empty.</summary>
        public string TIMSSCustomerIdentifierGet(string token)
        {
            return CallSSO("TIMSSCustomerIdentifierGet", VendorUserName, VendorPassword, token);
        }

        public bool SSOCustomerLogout(string vendorUserName, string vendorPassword, string ct)
        {
            // The comparison is case-sensitive, so only a reply of exactly "true" after trimming
            // counts as success.
            return CallSSO("SSOCustomerLogout", vendorUserName, vendorPassword, ct) == "true";
        }

        /// <summary>The customer; for the session also the addresses, cards, member flag and name.</summary>
        public Customer GetCustomerInfo(string masterCustomerId)
        {
            Customer customer = AmsService.Get<Customer>("customers/" + AmsService.Escape(masterCustomerId));
            if (customer == null)
                return null;
            var session = HttpContext.Current.Session;
            session["CustomerAddresses"] = ToAddresses(customer.Addresses);
            session["CustomerCreditCards"] = customer.CreditCards ?? new List<CreditCardDetails>();
            // The member flag is stored as the strings "1" and "0", not as a bool.
            session["CustomerIsMember"] = customer.IsMember ? "1" : "0";
            session["CustomerName"] = customer.FirstName + " " + customer.LastName;
            return customer;
        }

        private static Addresses ToAddresses(List<Address> list)
        {
            // A null list from the service becomes empty, so the session never holds null address
            // lists.
            list = list ?? new List<Address>();
            return new Addresses { AddressList = list, BillingAddresses = list.Where(x => x.BillToFlag).ToList() };
        }

        /// <summary>Adds an address, or for an existing address id makes it the billing or shipping one.</summary>
        public Address CreateCustomerAddress(AddressInput input)
        {
            string path = "customers/" + AmsService.Escape(input.MasterCustomerId) + "/addresses";
            Address address = AmsService.Post<Address>(path, input);
            // The list is fetched again after posting, so the session reflects the server's view,
            // including any billing or shipping flag the post changed.
            HttpContext.Current.Session["CustomerAddresses"] = ToAddresses(AmsService.Get<List<Address>>(path));
            return address;
        }

        public bool? AddNewCreditCard(CreditCardInput input)
        {
            string path = "customers/" + AmsService.Escape(input.MasterCustomerId) + "/creditcards";
            bool? ok = AmsService.Post<bool?>(path, input);
            HttpContext.Current.Session["CustomerCreditCards"] = AmsService.Get<List<CreditCardDetails>>(path);
            return ok;
        }
    }
}
