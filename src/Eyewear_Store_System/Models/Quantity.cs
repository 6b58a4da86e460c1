namespace Eyewear_Store_System.Models
{
    // The stock of an item in a branch
    public class Quantity
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public int BranchId { get; set; }
        public int ItemQuantity { get; set; }
    }
}
