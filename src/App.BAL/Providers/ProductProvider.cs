/*
 * Serves the product catalogue as JSON, and stores, flags and pages product reviews in the review
 * table through Db. Reading reviews takes two queries. The first gives the count and the rounded
 * average; the second gives the requested page in one of a fixed set of sort orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using App.BO;
using App.Common;

namespace App.BAL.Providers
{
    public class ProductProvider
    {
        /// <summary>Writes the catalogue, read afresh from the database, to the response as JSON.</summary>
        public void RetriveData(HttpContext context)
        {
            // An empty condition returns every listed product. The serializer limits are raised so
            // a large catalogue stays within what it will write.
            List<Product> products = new clsProductsBAL().GetProducts("");
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 100 };
            context.Response.ContentType = "application/json";
            context.Response.Write(serializer.Serialize(products));
        }

        /// <summary>Records a flag on each review of the product; false when it has none.</summary>
        public bool FlagReview(Identity identity, long ProductId)
        {
            // Increments flagcount on every review row of the product, so true means the product
            // has at least one review.
            return Db.Execute("UPDATE review SET flagcount = flagcount + 1 WHERE productid = @p0", ProductId) > 0;
        }

        public bool CreateReview(Identity identity, string comments, int productId, short starRating)
        {
            // productId is widened to long to match how product ids are bound elsewhere. The
            // customer's id and name are copied from identity into the row.
            return Db.Execute("INSERT INTO review (productid, mastercustomerid, customername, comments, starrating) VALUES (@p0, @p1, @p2, @p3, @p4)",
                (long)productId, identity.MasterCustomerId, identity.CustomerName, comments, starRating) > 0;
        }

        /// <summary>One page of a product's reviews in the order named by sort, with their count and average rating.</summary>
        public List<Review> GetReviews(string productId, int pageSize, int startIndex, string sort, out int totalCount, out decimal avgRating)
        {
            // Throws FormatException when productId is not an integer.
            long id = Convert.ToInt64(productId);
            ProductRatingSorting sorting;
            // Matching ignores case, so highestrating parses to HighestRating. Unknown or null
            // text falls back to Recent.
            if (!Enum.TryParse(sort, true, out sorting))
                sorting = ProductRatingSorting.Recent;
            string order;
            // ORDER BY is built only from these fixed strings, never from the caller's text,
            // because a column list cannot be a parameter. The default and Oldest orders end on
            // reviewid, so ties keep a fixed place across pages.
            switch (sorting)
            {
                case ProductRatingSorting.Oldest: order = "createddate, reviewid"; break;
                case ProductRatingSorting.HighestRating: order = "starrating DESC, createddate DESC"; break;
                case ProductRatingSorting.LowestRating: order = "starrating, createddate DESC"; break;
                default: order = "createddate DESC, reviewid DESC"; break;
            }
            // count(*) is bigint and the average is numeric, hence GetInt64 and GetDecimal.
            // coalesce turns the null average of a product with no reviews into 0.
            var stats = Db.Query("SELECT count(*), coalesce(avg(starrating), 0) FROM review WHERE productid = @p0", r => new { Count = r.GetInt64(0), Average = r.GetDecimal(1) }, id).First();
            totalCount = (int)stats.Count;
            // For example, ratings 5, 4 and 4 average 4.333... and are reported as 4.33.
            avgRating = Math.Round(stats.Average, 2);
            // For example, pageSize 10 with startIndex 20 returns the 21st to 30th reviews in the
            // chosen order.
            return Db.Query("SELECT reviewid, productid, customername, comments, starrating, createddate, flagcount FROM review WHERE productid = @p0 ORDER BY " + order + " LIMIT @p1 OFFSET @p2",
                r => new Review
                {
                    ReviewId = r.GetInt64(0),
                    ProductId = r.GetInt64(1),
                    CustomerName = r.IsDBNull(2) ? null : r.GetString(2),
                    Comments = r.IsDBNull(3) ? null : r.GetString(3),
                    StarRating = r.GetInt16(4),
                    CreatedDate = r.GetDateTime(5),
                    FlagCount = r.GetInt32(6)
                }, id, (long)pageSize, (long)startIndex);
        }
    }
}
