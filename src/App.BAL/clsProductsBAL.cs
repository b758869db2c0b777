/*
 * Reads and writes the shop's catalogue tables through Db: products and sub-products, related
 * items, look-up lists, the wish list, recently viewed products and reviews. Every product query
 * starts from ProductSelect and maps rows through ReadProduct, so the column order of the two must
 * stay in step. Sub-products are rows with a parentproductid. The catalogue listing leaves them
 * out, while the umbrella and sub-product calls select them explicitly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using App.BAL.Providers;
using App.BO;

namespace App.BAL
{
    /// <summary>The catalogue, wish list, recently viewed products and reviews, on the shop's database.</summary>
    public class clsProductsBAL
    {
        /// <summary>
        /// Ends with a space after FROM so callers can append a JOIN or WHERE directly. Category
        /// and topic ids come back as ascending comma-separated text such as 3,7,12, or null when
        /// there are none.
        /// </summary>
        private const string ProductSelect = @"SELECT p.productid, p.name, p.description, p.price, p.memberprice, p.minlistprice, p.maxlistprice,
 p.minmemberprice, p.maxmemberprice, p.stockavailable, p.inventoried, p.backorderavailable, p.ismemberonly, p.discontinued, p.productimage,
 (SELECT string_agg(c.categoryid::text, ',' ORDER BY c.categoryid) FROM product_category c WHERE c.productid = p.productid),
 (SELECT string_agg(t.topicid::text, ',' ORDER BY t.topicid) FROM product_topic t WHERE t.productid = p.productid),
 p.title_content, p.keywords_content, p.description_content
 FROM product p ";

        /// <summary>
        /// Reads columns 0 to 19 by position to match ProductSelect. Name, prices, stock and flags
        /// are read without null checks, so those columns must not be NULL.
        /// </summary>
        internal static Product ReadProduct(IDataRecord r)
        {
            return new Product
            {
                ProductId = r.GetInt64(0),
                ProductName = r.GetString(1),
                Description = r.IsDBNull(2) ? null : r.GetString(2),
                Price = r.GetDecimal(3),
                MemberPrice = r.GetDecimal(4),
                MinListPrice = r.GetDecimal(5),
                MaxListPrice = r.GetDecimal(6),
                MinMemberPrice = r.GetDecimal(7),
                MaxMemberPrice = r.GetDecimal(8),
                StockAvailable = r.GetInt32(9),
                Inventoried = r.GetBoolean(10),
                BackorderAvailable = r.GetBoolean(11),
                IsMemberOnly = r.GetBoolean(12),
                Discontinued = r.GetBoolean(13),
                ProductImage = r.IsDBNull(14) ? null : r.GetString(14),
                Categories = r.IsDBNull(15) ? null : r.GetString(15),
                TopicCategoryIds = r.IsDBNull(16) ? null : r.GetString(16),
                TITLE_CONTENT = r.IsDBNull(17) ? null : r.GetString(17),
                KEYWORDS_CONTENT = r.IsDBNull(18) ? null : r.GetString(18),
                DESCRIPTION_CONTENT = r.IsDBNull(19) ? null : r.GetString(19)
            };
        }

        public Items GetItems()
        {
            // One reader serves all three tables, so each query must return an integer id followed
            // by a name.
            Func<IDataRecord, Item> read = r => new Item { Id = r.GetInt32(0), Name = r.GetString(1) };
            return new Items
            {
                Formats = Db.Query("SELECT formatid, name FROM format ORDER BY formatid", read),
                Categories = Db.Query("SELECT categoryid, name FROM category ORDER BY categoryid", read),
                Topics = Db.Query("SELECT topicid, name FROM topic ORDER BY topicid", read)
            };
        }

        /// <summary>
        /// The listed products (no sub-products) that meet the condition, each once. The condition is
        /// SQL over the aliases product, prodfrmt, prodCat and prodtopic.
        /// </summary>
        public List<Product> GetProducts(string condition)
        {
            // The filter sits in an IN subquery over the joined tables, so a product that matches
            // through several formats, categories or topics still appears once. The condition is
            // inserted as text and binds no parameters, so it may use only the aliases named
            // above.
            string sql = ProductSelect + @"WHERE p.parentproductid IS NULL AND p.productid IN (SELECT product.productid FROM product
 LEFT JOIN product_format prodfrmt ON prodfrmt.productid = product.productid
 LEFT JOIN product_category prodCat ON prodCat.productid = product.productid
 LEFT JOIN product_topic prodtopic ON prodtopic.productid = product.productid"
                + (string.IsNullOrEmpty(condition) ? "" : " WHERE " + condition) + ") ORDER BY p.productid";
            return Db.Query(sql, ReadProduct);
        }

        public Product GetProducts(long ProductId)
        {
            // Unlike the listing, this also finds sub-products; it answers null for an unknown id.
            return Db.Query(ProductSelect + "WHERE p.productid = @p0", ReadProduct, ProductId).FirstOrDefault();
        }

        /// <summary>The umbrella product of a sub-product, or 0.</summary>
        public long GetParentProduct(long ProductId)
        {
            // FirstOrDefault over an empty list of long gives 0, which stands for no parent.
            return Db.Query("SELECT parentproductid FROM product WHERE productid = @p0 AND parentproductid IS NOT NULL", r => r.GetInt64(0), ProductId).FirstOrDefault();
        }

        public ShareProduct GetProductDetails(long ProductId)
        {
            return Db.Query("SELECT productid, name, description, productimage FROM product WHERE productid = @p0",
                r => new ShareProduct { ProductId = r.GetInt64(0), ProductName = r.GetString(1), Description = r.IsDBNull(2) ? null : r.GetString(2), ProductImage = r.IsDBNull(3) ? null : r.GetString(3) },
                ProductId).FirstOrDefault();
        }

        public List<Product> GetUmbrellProducts(long ProductId)
        {
            // Answers the sub-products in id order, or an empty list when there are none.
            return Db.Query(ProductSelect + "WHERE p.parentproductid = @p0 ORDER BY p.productid", ReadProduct, ProductId);
        }

        public Product GetSubProductDetails(long ProductId)
        {
            // Answers null for an umbrella or stand-alone product, since neither has a parent.
            return Db.Query(ProductSelect + "WHERE p.productid = @p0 AND p.parentproductid IS NOT NULL", ReadProduct, ProductId).FirstOrDefault();
        }

        public List<Product> GetRelatedItems(int productid)
        {
            // The join selects the related rows, not the product itself.
            return Db.Query(ProductSelect + "JOIN related_product rp ON rp.relatedid = p.productid WHERE rp.productid = @p0 ORDER BY p.productid", ReadProduct, (long)productid);
        }

        /// <summary>Adds a product to the customer's list; From tells where it was added from.</summary>
        public string SaveWishList(long ProductId, string CustomerID, int From)
        {
            // WHERE EXISTS inserts nothing for an unknown product, and a conflicting insert
            // affects zero rows. Both cases answer ALREADY_EXISTS.
            int added = Db.Execute("INSERT INTO wishlist (customerid, productid, addedfrom) SELECT @p0, @p1, @p2 WHERE EXISTS (SELECT 1 FROM product WHERE productid = @p1) ON CONFLICT DO NOTHING",
                CustomerID, ProductId, From);
            return added > 0 ? "ADDED_SUCCESSFULLY" : "ALREADY_EXISTS";
        }

        public List<Product> GetWishListItems(string CustomerID)
        {
            // Newest additions come first by the added column, with product id breaking ties.
            return Db.Query(ProductSelect + "JOIN wishlist w ON w.productid = p.productid WHERE w.customerid = @p0 ORDER BY w.added DESC, p.productid", ReadProduct, CustomerID ?? "");
        }

        public List<Product> GetFavouriteItems(string masterid)
        {
            return GetWishListItems(masterid);
        }

        public string RemoveFavouriteItem(string productid, string masterid)
        {
            // Convert.ToInt64 throws on a non-numeric id. Zero rows deleted answers NOT_FOUND.
            int removed = Db.Execute("DELETE FROM wishlist WHERE customerid = @p0 AND productid = @p1", masterid, Convert.ToInt64(productid));
            return removed > 0 ? "REMOVED_SUCCESSFULLY" : "NOT_FOUND";
        }

        /// <summary>What this address viewed before, newest first; then records this view.</summary>
        public List<Product> GetRecentlyViewedItems(string IPAddress, int productid)
        {
            // Grouping counts repeated views once, ordered by the latest view. The product now
            // shown is excluded and the list is capped at 10.
            List<Product> viewed = Db.Query(ProductSelect + @"JOIN (SELECT productid, max(viewed) AS viewed FROM recently_viewed WHERE ipaddress = @p0 AND productid <> @p1 GROUP BY productid) v
 ON v.productid = p.productid ORDER BY v.viewed DESC LIMIT 10", ReadProduct, IPAddress, (long)productid);
            // The read runs before this insert, so the current view never lists itself. Every call
            // adds a row, even for a repeat view.
            Db.Execute("INSERT INTO recently_viewed (ipaddress, productid) VALUES (@p0, @p1)", IPAddress, (long)productid);
            return viewed;
        }

        /// <summary>Stores the customer's review when there are comments; answers the product's reviews.</summary>
        public List<Review> GetProductReviews(Identity customer, string comments, int productId, short starRating, string sort)
        {
            // Null or empty comments skip the insert, so the same call also works as a plain read.
            if (!string.IsNullOrEmpty(comments))
                new ProductProvider().CreateReview(customer, comments, productId, starRating);
            int totalCount;
            decimal avgRating;
            // int.MaxValue as page size with start 0 returns all of the product's reviews in one
            // list.
            return new ProductProvider().GetReviews(productId.ToString(), int.MaxValue, 0, sort, out totalCount, out avgRating);
        }
    }
}
