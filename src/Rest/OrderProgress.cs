/*
 * Pairs an order id with a completion flag stored as an int.
 */
namespace Pelviria.Rest
{
    public class OrderProgress
    {
        public int OrderId { get; set; }
        public int IsCompleted { get; set; }

        public OrderProgress()
        {
        }
    }
}
