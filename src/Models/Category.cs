/*
 * Category model with a fixed in-memory list. GetCategories builds and returns a new list of seven
 * id and name pairs on every call, with Products left null on each one. It is an instance method,
 * so a Category must be created before calling it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Shopping.Models
{
    public class Category
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public virtual List<Product> Products { get; set; }

        public List<Category> GetCategories()
        {
            List<Category> CList = new List<Category>();
            CList.Add(new Category() { ID = 1, Name = "Community Outreach" });
            CList.Add(new Category() { ID = 2, Name = "Patient Education" });
            CList.Add(new Category() { ID = 3, Name = "Practice Displays" });
            CList.Add(new Category() { ID = 4, Name = "Study Materials" });
            CList.Add(new Category() { ID = 5, Name = "Coding" });
            CList.Add(new Category() { ID = 6, Name = "Practice Management" });
            CList.Add(new Category() { ID = 7, Name = "Research & Information" });

            return CList;
        }
    }
}
