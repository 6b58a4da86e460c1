using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Eyewear_Store_System.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;

namespace WebApplication1.Models
{
    // Creates the database and its starting data when the application starts
    public class ApplicationDbInitializer : CreateDatabaseIfNotExists<ApplicationDbContext>
    {
        protected override void Seed(ApplicationDbContext db)
        {
            RoleManager<IdentityRole> roleManager = new RoleManager<IdentityRole>(new RoleStore<IdentityRole>(db));
            foreach (string role in new[] { "Admins", "Employees", "Customers" })
            {
                roleManager.Create(new IdentityRole(role));
            }

            Branch first = db.Branches.Add(new Branch { BranchName = "Downtown" });
            db.Branches.Add(new Branch { BranchName = "Riverside" });
            db.Insurances.Add(new Insurance { Description = "No insurance" });
            db.Insurances.Add(new Insurance { Description = "Health Plus" });
            db.Categories.Add(new Category { CategoryName = "Eyeglasses", Items = new List<Item> {
                NewItem("EG-101", "Lumen", "Black", 120), NewItem("EG-202", "Optica", "Brown", 95) } });
            db.Categories.Add(new Category { CategoryName = "Sunglasses", Items = new List<Item> {
                NewItem("SG-303", "Solaris", "Gold", 150), NewItem("SG-404", "Lumen", "Blue", 80) } });
            db.Categories.Add(new Category { CategoryName = "Contact lenses", Items = new List<Item> {
                NewItem("CL-505", "Aqua", "Clear", 30) } });
            db.SaveChanges();

            foreach (Item item in db.Items.ToList())
            {
                foreach (Branch branch in db.Branches.ToList())
                {
                    db.Quantities.Add(new Quantity { ItemId = item.Id, BranchId = branch.Id, ItemQuantity = 20 });
                }
            }
            db.SaveChanges();

            UserManager<ApplicationUser> userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(db));
            AddUser(userManager, new ApplicationUser { UserName = "admin", Email = "admin@shop.example" }, "Admin123", "Admins");
            AddUser(userManager, new ApplicationUser { UserName = "employee", Email = "employee@shop.example", BranchId = first.Id }, "Employee123", "Employees");
        }

        private static Item NewItem(string modelNumber, string brandName, string color, double price)
        {
            return new Item { ModelNumber = modelNumber, BrandName = brandName, Color = color, Price = price, ItemImage = "/Content/item.png" };
        }

        private static void AddUser(UserManager<ApplicationUser> userManager, ApplicationUser user, string password, string role)
        {
            userManager.Create(user, password);
            userManager.AddToRole(user.Id, role);
        }
    }
}
