using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Eyewear_Store_System.Tests
{
    // A visitor of the running application (started by test.sh), with its own cookies
    public class Site
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("APP_URL") ?? "http://127.0.0.1:8080";
        public static string MailLog => File.ReadAllText(Environment.GetEnvironmentVariable("MAIL_LOG") ?? "run/mail.log");

        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Url) };
        public string Path;
        public HttpStatusCode Status;

        public static Site SignedIn(string userName, string password)
        {
            var site = new Site();
            site.Post("/Account/Login", "UserName", userName, "Password", password);
            return site;
        }

        public static Site NewCustomer(out string userName)
        {
            userName = "c" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var site = new Site();
            site.Post("/Account/Register", "UserName", userName, "Email", userName + "@mail.example", "PhoneNumber", "555", "Password", "Secret123");
            return site;
        }

        public string Get(string path)
        {
            return Read(client.GetAsync(path).Result);
        }

        // fields: name, value, name, value, ...
        public string Post(string path, params string[] fields)
        {
            var form = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < fields.Length; i += 2)
                form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            return Read(client.PostAsync(path, new FormUrlEncodedContent(form)).Result);
        }

        // Buys an item now and pays for it; returns the order's number, the last of My orders
        public string BuyNow(int itemId, int quantity, int branchId)
        {
            Get("/Items/Details/" + itemId);
            Post("/Home/Buy", "Quantity", quantity.ToString(), "BranchId", branchId.ToString());
            Get("/Home/Pay");
            return Rows(Get("/Orders/GetOrdersByUser")).Last().Split('|')[0];
        }

        // The cells of each table row, joined by |, tags left out
        public static List<string> Rows(string html)
        {
            return Regex.Matches(html, "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(tr => string.Join("|", Regex.Matches(tr.Groups[1].Value, "<td>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                    .Select(td => Regex.Replace(Regex.Replace(td.Groups[1].Value, "<[^>]+>", ""), "\\s+", " ").Trim())))
                .Where(row => row != "").ToList();
        }

        // The names and values of a page's inputs, hidden ones and the anti-forgery token included
        public static List<string> Fields(string html)
        {
            return Regex.Matches(html, "<input [^>]*name=\"([^\"]+)\" [^>]*value=\"([^\"]*)\"").Cast<Match>()
                .SelectMany(m => new[] { m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value) }).ToList();
        }

        // A page's first anti-forgery token, as a field to post
        public static string[] Token(string html)
        {
            return new[] { "__RequestVerificationToken", Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value };
        }

        private string Read(HttpResponseMessage response)
        {
            Path = response.RequestMessage.RequestUri.AbsolutePath;
            Status = response.StatusCode;
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
