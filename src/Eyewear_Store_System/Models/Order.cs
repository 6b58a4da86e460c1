using System;
using System.Collections.Generic;
using WebApplication1.Models;

namespace Eyewear_Store_System.Models
{
    public class Order
    {
        // AllStatus[1]: saved in a cart, not yet ordered; AllStatus[2]: paid
        public static List<string> AllStatus = new List<string> { "Canceled", "Saved", "Paid", "Shipped", "Delivered" };

        public int Id { get; set; }
        public int ItemId { get; set; }
        public virtual Item Item { get; set; }
        public string UserId { get; set; }
        public virtual ApplicationUser User { get; set; }
        public DateTime Date { get; set; }
        public int Quantity { get; set; }
        public double Price { get; set; }
        public int BranchId { get; set; }
        public virtual Branch Branch { get; set; }
        public string Status { get; set; }
        public int? CartId { get; set; }
        public virtual Cart Cart { get; set; }
    }
}
