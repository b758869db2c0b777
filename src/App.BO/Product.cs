/*
 * Plain data-holding types with only auto-properties and no behaviour. Product is a catalogue
 * item: list and member prices with their minimum and maximum ranges, stock and availability
 * flags, image and category fields, and page metadata text. Item is an id and name pair, and Items
 * groups lists of them for formats, categories and topics. ShareProduct is a trimmed product view,
 * and Review is a customer rating with its time and flag count. Nothing here is validated or
 * computed, so rules such as a minimum price not above its maximum hold only if the code that
 * fills these objects keeps them.
 */
using System;
using System.Collections.Generic;

namespace App.BO
{
    public class Product
    {
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public decimal MemberPrice { get; set; }
        public decimal MinListPrice { get; set; }
        public decimal MaxListPrice { get; set; }
        public decimal MinMemberPrice { get; set; }
        public decimal MaxMemberPrice { get; set; }
        public int StockAvailable { get; set; }
        public bool Inventoried { get; set; }
        public bool BackorderAvailable { get; set; }
        public bool IsMemberOnly { get; set; }
        public bool Discontinued { get; set; }
        public string ProductImage { get; set; }
        public string Categories { get; set; }
        /// <summary>
        /// Categories and topic ids are single strings, not lists like those in Items, so how
        /// several values are joined is left to the code that sets them.
        /// </summary>
        public string TopicCategoryIds { get; set; }
        public string TITLE_CONTENT { get; set; }
        public string KEYWORDS_CONTENT { get; set; }
        public string DESCRIPTION_CONTENT { get; set; }
    }

    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class Items
    {
        public List<Item> Formats { get; set; }
        public List<Item> Categories { get; set; }
        public List<Item> Topics { get; set; }
    }

    public class ShareProduct
    {
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public string Description { get; set; }
        public string ProductImage { get; set; }
    }

    public class Review
    {
        public long ReviewId { get; set; }
        public long ProductId { get; set; }
        public string CustomerName { get; set; }
        public string Comments { get; set; }
        public short StarRating { get; set; }
        public DateTime CreatedDate { get; set; }
        public int FlagCount { get; set; }
    }
}
