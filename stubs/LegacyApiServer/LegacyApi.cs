// Part of LegacyApiServer (see Program.cs): turns each call of the older API into a call of the site's
// REST API and its JSON answer back into the older XML entity.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using SolvaLix.Gemini.Commons.Entity;
using SolvaLix.Gemini.Commons.Rest;

namespace LegacyApiServer
{
    /// <summary>
    /// Answers only four routes: the GET of a user by name, the GET of an issue, and the POST of a
    /// comment or of a source-control file link. Each is answered by one call to the site's REST
    /// API, using Basic credentials rebuilt from the gemini token headers. Unlike the older API,
    /// which serves more calls, it gives any other method or path a 404 RestError. When the site
    /// answers with an error, the XML RestError carries the site's status; when the site cannot be
    /// reached, it carries 502.
    /// </summary>
    public class LegacyApi
    {
        private readonly Uri site;

        public LegacyApi(Uri site)
        {
            this.site = site;
        }

        public void Handle(HttpListenerContext context)
        {
            HttpStatusCode status = HttpStatusCode.OK;
            object answer;
            try
            {
                answer = Answer(context.Request);
            }
            catch (SiteException ex)
            {
                status = ex.Status;
                answer = new RestError(ex.Status, ex.Message);
            }
            catch (Exception ex)
            {
                status = HttpStatusCode.InternalServerError;
                answer = new RestError(status, ex.Message);
            }
            Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, (int)status);

            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "text/xml";
            new XmlSerializer(answer.GetType()).Serialize(context.Response.OutputStream, answer);
            context.Response.Close();
        }

        private object Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string auth = SiteAuthorization(request);
            Match m;

            if (request.HttpMethod == "GET" && (m = Regex.Match(path, @"/api/users\.ashx/users/username/([^/]+)$")).Success)
            {
                // The site reads "!" as "\" in a user name (domain\user)
                string username = Uri.UnescapeDataString(m.Groups[1].Value).Replace("\\", "!");
                JToken user = Call("GET", "api/users/username/" + Uri.EscapeDataString(username), auth, null)["BaseEntity"];
                // The site blanks Username in its answers (UserManager.RemoveSensitiveData): give back the name asked for
                return new UserEN { UserID = (int)user["Id"], UserName = Uri.UnescapeDataString(m.Groups[1].Value), Firstname = (string)user["Firstname"], Surname = (string)user["Surname"], EmailAddress = (string)user["Email"] };
            }

            if (request.HttpMethod == "GET" && (m = Regex.Match(path, @"/api/issues\.ashx/issues/(\d+)$")).Success)
            {
                JToken item = Call("GET", "api/items/" + m.Groups[1].Value, auth, null)["BaseEntity"];
                return new IssueEN { IssueID = (int)item["Id"], ProjectID = (int)item["ProjectId"], IssueSummary = (string)item["Title"] };
            }

            if (request.HttpMethod == "POST" && (m = Regex.Match(path, @"/api/issues\.ashx/issues/(\d+)/comments$")).Success)
            {
                IssueCommentEN comment = Read<IssueCommentEN>(request);
                comment.IssueID = int.Parse(m.Groups[1].Value);
                JObject body = new JObject { ["IssueId"] = comment.IssueID, ["ProjectId"] = comment.ProjectID, ["UserId"] = comment.UserID, ["Comment"] = comment.Comment };
                comment.CommentID = (int)Call("POST", "api/items/" + comment.IssueID + "/comments", auth, body)["BaseEntity"]["Id"];
                return comment;
            }

            if (request.HttpMethod == "POST" && (m = Regex.Match(path, @"/api/issues\.ashx/issues/(\d+)/sourcecontrol$")).Success)
            {
                SourceControlEN file = Read<SourceControlEN>(request);
                file.IssueID = int.Parse(m.Groups[1].Value);
                JObject body = new JObject { ["IssueId"] = file.IssueID, ["Name"] = file.FileName, ["Path"] = file.FilePath, ["Repository"] = file.SourceControlRepository };
                file.FileID = (int)Call("POST", "api/items/" + file.IssueID + "/sourcecontrolfiles", auth, body)["Id"];
                return file;
            }

            throw new SiteException(HttpStatusCode.NotFound, "Not served by the legacy API stand-in: " + request.HttpMethod + " " + path);
        }

        /// <summary>
        /// The site takes Basic credentials "username:secret", where the secret is either the Base64 of the
        /// MD5 digest it keeps as the password (what gemini-password-token carries) or the API key.
        /// </summary>
        private static string SiteAuthorization(HttpListenerRequest request)
        {
            string user = request.Headers[RestConstants.GeminiUserToken];
            if (user == null)
                return null;

            string secret = request.Headers[RestConstants.GeminiPasswordToken];
            if (secret == null)
            {
                string apiKey = request.Headers[RestConstants.GeminiApiToken];
                secret = apiKey == null ? "" : Encoding.Default.GetString(Convert.FromBase64String(apiKey));
            }
            string credentials = Encoding.Default.GetString(Convert.FromBase64String(user)) + ":" + secret;
            return "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(credentials));
        }

        private static T Read<T>(HttpListenerRequest request)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(request.InputStream);
        }

        private JToken Call(string method, string relativeUrl, string auth, JObject body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(site, relativeUrl));
            request.Method = method;
            request.Accept = "application/json";
            if (auth != null)
                request.Headers[HttpRequestHeader.Authorization] = auth;
            if (body != null)
            {
                request.ContentType = "application/json";
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(body.ToString());
                }
            }

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    JToken answer = JToken.Parse(ReadAll(response));
                    if (answer.Type == JTokenType.Null)
                        throw new SiteException(HttpStatusCode.NotFound, "Not found: " + relativeUrl);
                    return answer;
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null)
                    throw new SiteException(HttpStatusCode.BadGateway, "Gemini site not reachable at " + site + ": " + ex.Message);
                throw new SiteException(response.StatusCode, "Gemini site answered " + (int)response.StatusCode + " to " + method + " " + relativeUrl + ": " + ReadAll(response));
            }
        }

        private static string ReadAll(WebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        private class SiteException : Exception
        {
            public SiteException(HttpStatusCode status, string message) : base(message)
            {
                Status = status;
            }

            public HttpStatusCode Status { get; private set; }
        }
    }
}
