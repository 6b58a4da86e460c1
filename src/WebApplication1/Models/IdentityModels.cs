using System.Data.Entity;
using Eyewear_Store_System.Models;
using Microsoft.AspNet.Identity.EntityFramework;

namespace WebApplication1.Models
{
    public class ApplicationUser : IdentityUser
    {
        public int? BranchId { get; set; }
        public virtual Branch Branch { get; set; }
    }

    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        public ApplicationDbContext()
            : base("DefaultConnection", throwIfV1Schema: false)
        {
        }

        public DbSet<Branch> Branches { get; set; }
        public DbSet<Item> Items { get; set; }
        public DbSet<Order> Orders { get; set; }
        public DbSet<Cart> Carts { get; set; }
        public DbSet<Quantity> Quantities { get; set; }
        public DbSet<Category> Categories { get; set; }
        public DbSet<Invoice> Invoices { get; set; }
        public DbSet<Insurance> Insurances { get; set; }
        public DbSet<EyePrescription> EyePrescriptions { get; set; }
        public DbSet<InvoiceItem> InvoiceItems { get; set; }
    }
}
