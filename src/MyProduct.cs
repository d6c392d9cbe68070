/*
 * Plain data holder for one product's name, id, price and description.
 */
namespace PuyottoAnlyzer
{
    public class MyProduct
    {
        public string ProductName { get; set; }
        public string ProductId { get; set; }
        public double ProductPrice { get; set; }
        public string ProductDescription { get; set; }
    }
}
