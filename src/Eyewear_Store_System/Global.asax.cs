using System.Data.Entity;
using System.Web.Mvc;
using System.Web.Routing;
using WebApplication1.Models;

namespace Eyewear_Store_System
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            Database.SetInitializer(new ApplicationDbInitializer());
            RouteTable.Routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional },
                namespaces: new[] { "WebApplication1.Controllers", "Eyewear_Store_System.Controllers" }
            );
        }
    }
}
