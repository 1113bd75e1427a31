// LegacyApiServer: a stand-in for the older Gemini REST API (/api/users.ashx/..., /api/issues.ashx/...,
// XML bodies, gemini-*-token headers) that the Subversion hook SolvaLix.Gemini.SourceControl.TSVN calls
// through SolvaLix.Gemini.WebServices. The web site of this code base does not serve that API. This
// console program answers just the four calls the hook makes, by calling the site's own REST API
// (api/users/username/{u}, api/items/{id}, api/items/{id}/comments, api/items/{id}/sourcecontrolfiles)
// as the same user, so that comments and file links land on the real item.
//
// Usage: mono LegacyApiServer.exe [listenPrefix [siteUrl]]
// Defaults: listens on http://127.0.0.1:8081/ and calls the site at http://127.0.0.1:8080/.
using System;
using System.Net;

namespace LegacyApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string prefix = WithSlash(args.Length > 0 ? args[0] : "http://127.0.0.1:8081/");
            string site = WithSlash(args.Length > 1 ? args[1] : "http://127.0.0.1:8080/");

            LegacyApi api = new LegacyApi(new Uri(site));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Legacy API stand-in listening on {0}, answering through {1}", prefix, site);

            // One request at a time: the hook makes its calls one after another.
            while (true)
            {
                api.Handle(listener.GetContext());
            }
        }

        private static string WithSlash(string url)
        {
            return url.EndsWith("/") ? url : url + "/";
        }
    }
}
