/*
 * A plain model that only holds values. HomeController does not import this namespace, so the
 * Product type it serializes is a different one.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Shopping.Models
{
    public class Product
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public double Price { get; set; }
        public string Author { get; set; }
        public string Format { get; set; }
        public string Topic { get; set; }
        public string Category { get; set; }
        public string ImageSrc { get; set; }
    }
}
