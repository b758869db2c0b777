namespace App.Common
{
    /// <summary>The orders in which a product's reviews can be listed.</summary>
    public enum ProductRatingSorting
    {
        Recent,
        Oldest,
        HighestRating,
        LowestRating
    }
}
