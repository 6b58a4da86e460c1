using System.Collections.Generic;

namespace Eyewear_Store_System.Models
{
    public class Cart
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public virtual ICollection<Order> Orders { get; set; }
    }
}
