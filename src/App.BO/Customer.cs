/*
 * Plain data shapes for the customer side of the shop: identity, profile, addresses and payment
 * cards, with no behaviour of their own. OrderProvider finds a Customer under the CustomerDetails
 * session key and an Addresses under CustomerAddresses. ProductProvider copies an Identity's id
 * and name into review rows. Separate input classes carry the fields of a write request, so read
 * and write shapes can differ.
 */
using System;
using System.Collections.Generic;

namespace App.BO
{
    /// <summary>
    /// MasterCustomerId keys the cart, order and download paths, and together with the name it is
    /// stored on reviews.
    /// </summary>
    public class Identity
    {
        public string MasterCustomerId { get; set; }
        public int SubCustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CurrencyCode { get; set; }
    }

    /// <summary>
    /// Extends Identity, so a Customer can be passed wherever an Identity is taken, such as to the
    /// review methods.
    /// </summary>
    public class Customer : Identity
    {
        public string RecordType { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CurrencyCodeString { get; set; }
        /// <summary>
        /// A bool here, while the cart pricing reads a separate CustomerIsMember session value as
        /// text.
        /// </summary>
        public bool IsMember { get; set; }
        public List<Address> Addresses { get; set; }
        public List<CreditCardDetails> CreditCards { get; set; }
    }

    /// <summary>
    /// Every field is a string, IsMember included, unlike Customer's bool.
    /// </summary>
    public class SessionInfo
    {
        public string Token { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string IsMember { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// GetTaxAmount looks only in AddressList for the ship-to entry; BillingAddresses is a separate
    /// list.
    /// </summary>
    public class Addresses
    {
        public List<Address> AddressList { get; set; }
        public List<Address> BillingAddresses { get; set; }
    }

    public class Address
    {
        public long CustomerAddressId { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public string AddressLabel { get; set; }
        public string AddressStatusCode { get; set; }
        public string AddressTypeCodeString { get; set; }
        public string AttentionLine { get; set; }
        public string City { get; set; }
        public string CompanyName { get; set; }
        public bool ConfidentialFlag { get; set; }
        public string CountryCode { get; set; }
        public string County { get; set; }
        public bool DirectoryFlag { get; set; }
        public string FormattedAddress { get; set; }
        public string FormattedDetail { get; set; }
        public string JobTitle { get; set; }
        public string LabelName { get; set; }
        public string MailStop { get; set; }
        public string PostalCode { get; set; }
        public DateTime? SeasonalStartDate { get; set; }
        public DateTime? SeasonalEndDate { get; set; }
        public string State { get; set; }
        public bool WebMobileDirectory { get; set; }
        public bool BillToFlag { get; set; }
        /// <summary>
        /// The first address in AddressList with this flag set is the one whose CountryCode and
        /// State go to the tax query.
        /// </summary>
        public bool ShipToFlag { get; set; }
    }

    /// <summary>
    /// The write shape of an address. Its owner and relationship switches have no counterpart in
    /// Address.
    /// </summary>
    public class AddressInput
    {
        /// <summary>
        /// Nullable, unlike Address.CustomerAddressId, so a request can carry no id.
        /// </summary>
        public long? CustomerAddressId { get; set; }
        public string InternalKey { get; set; }
        public string NavigationKey { get; set; }
        public string MasterCustomerId { get; set; }
        public int SubCustomerId { get; set; }
        public string AddedOrModifiedBy { get; set; }
        public string AddressTypeCode { get; set; }
        public int PrioritySeq { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public string AddressLabel { get; set; }
        public string AddressStatusCode { get; set; }
        public string AttentionLine { get; set; }
        public bool BillToFlag { get; set; }
        public bool ShipToFlag { get; set; }
        public string CompanyName { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string CountryCode { get; set; }
        public string County { get; set; }
        public string PostalCode { get; set; }
        public bool ConfidentialFlag { get; set; }
        public bool DirectoryFlag { get; set; }
        public string FormattedAddress { get; set; }
        public string FormattedDetail { get; set; }
        public string JobTitle { get; set; }
        public string LabelName { get; set; }
        public string MailStop { get; set; }
        public string PersonalLine { get; set; }
        public bool OverrideAddressValidation { get; set; }
        public long? OwnerAddressId { get; set; }
        public bool LinkToOwnersAddress { get; set; }
        public string OwnerAddressStatusCode { get; set; }
        public string OwnerRecordType { get; set; }
        public string OwnerCompanyName { get; set; }
        public DateTime? SeasonalStartDate { get; set; }
        public DateTime? SeasonalEndDate { get; set; }
        public bool RecurFlag { get; set; }
        public bool WebMobileDirectory { get; set; }
        public bool CreateNewAddressIfOrdersExist { get; set; }
        public bool CreateRelationshipRecord { get; set; }
        public bool SetRelationshipAsPrimary { get; set; }
        public bool EndOldPrimaryRelationship { get; set; }
    }

    /// <summary>
    /// Has no full card number or Cvv2 field, unlike the two input shapes below.
    /// </summary>
    public class CreditCardDetails
    {
        public string PartialCardNumber { get; set; }
        public string CreditCardType { get; set; }
        public string NameOnCard { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }

    /// <summary>
    /// Carries the owning customer's ids alongside the card and billing address fields.
    /// </summary>
    public class CreditCardInput
    {
        public string InternalKey { get; set; }
        public string NavigationKey { get; set; }
        public string MasterCustomerId { get; set; }
        public int SubCustomerId { get; set; }
        public string ReceiptType { get; set; }
        public string CreditCardNumber { get; set; }
        /// <summary>
        /// Month and year are separate shorts, not one date as in CreditCardDetails.ExpirationDate.
        /// </summary>
        public short ExpirationMonth { get; set; }
        public short ExpirationYear { get; set; }
        public string Cvv2 { get; set; }
        public string NameOnCard { get; set; }
        public string BillingAddressStreet { get; set; }
        public string BillingAddressCity { get; set; }
        public string BillingAddressState { get; set; }
        public string BillingAddressPostalCode { get; set; }
        public string BillingAddressCountryCode { get; set; }
        public string AddedOrModifiedBy { get; set; }
    }

    /// <summary>
    /// The card fields plus a WantToSave choice, with no customer or billing address fields.
    /// </summary>
    public class SaveCreditcardInput
    {
        public string CreditCardNumber { get; set; }
        public string CreditCardType { get; set; }
        public string NameOnCard { get; set; }
        public short ExpirationMonth { get; set; }
        public short ExpirationYear { get; set; }
        public string Cvv2 { get; set; }
        public bool WantToSave { get; set; }
    }
}
