using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;

namespace tests
{
    /// <summary>A visitor of the started site (scripts/test starts it on the test database): cookies kept, redirects not followed.</summary>
    public class Site
    {
        public const string Address = "http://127.0.0.1:8080";
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });
        public HttpStatusCode Status;
        public string Location = "", Body = "";

        public Site Get(string path)
        {
            return Read(client.GetAsync(Address + path).Result);
        }

        /// <summary>Gets the page, then posts its form back (its hidden fields, the given fields, the button's name).</summary>
        public Site PostBack(string path, Dictionary<string, string> fields)
        {
            Get(path);
            return Post(path, fields);
        }

        /// <summary>Posts the form of the page last read back to path, with files (field name, file name, content) as a multipart form.</summary>
        public Site Post(string path, Dictionary<string, string> fields, params Tuple<string, string, byte[]>[] files)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(Body, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            foreach (KeyValuePair<string, string> f in fields)
                form[f.Key] = f.Value;
            if (files.Length == 0)
                return Read(client.PostAsync(Address + path, new FormUrlEncodedContent(form)).Result);
            MultipartFormDataContent multipart = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> f in form)
                multipart.Add(new StringContent(f.Value), f.Key);
            foreach (Tuple<string, string, byte[]> file in files)
                multipart.Add(new ByteArrayContent(file.Item3), file.Item1, file.Item2);
            return Read(client.PostAsync(Address + path, multipart).Result);
        }

        /// <summary>Posts JSON to path, as a page's script calls its page methods.</summary>
        public Site PostJson(string path, string json)
        {
            return Read(client.PostAsync(Address + path, new StringContent(json, Encoding.UTF8, "application/json")).Result);
        }

        public Site SignIn(string email, string password)
        {
            return PostBack("/admin", new Dictionary<string, string> { { "txtEmail", email }, { "txtPassword", password }, { "btnSignIn", "Sign in" } });
        }

        private Site Read(HttpResponseMessage response)
        {
            Status = response.StatusCode;
            Location = response.Headers.Location == null ? "" : response.Headers.Location.OriginalString;
            Body = response.Content.ReadAsStringAsync().Result;
            return this;
        }

        /// <summary>A new active user with that type and password "pw"; returns its e-mail.</summary>
        public static string NewUser(int userType, bool isSetup = false)
        {
            string email = "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
            Db.Insert("INSERT INTO pal_User (email, password, name, surname, userType, isSetup) VALUES (@0, 'pw', 'Test', 'User', @1, @2)", email, userType, isSetup);
            return email;
        }
    }
}
