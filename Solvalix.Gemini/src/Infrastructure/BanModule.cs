/*
 * Blocks requests from banned client addresses by redirecting them to a static ban page. The
 * static constructor reads app_data/ban.xml once per application domain into two static lists, one
 * of exact addresses and one of address ranges, which all instances share. On BeginRequest the
 * caller's address is checked against the exact list first and then against each range, and a
 * match is logged and redirected.
 */
using Solvalix.Foundation.Commons.Core;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Foundation.Utility.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Xml;

namespace Solvalix.Gemini.Infrastructure
{
    public class BanModule : DisposableResource, IHttpModule
    {
        /// <summary>
        /// Runs once per application domain, so edits to ban.xml take effect only after a restart.
        /// </summary>
        static BanModule()
        {
            LoadBans();
        }

        /// <summary>
        /// Initializes the specified application.
        /// </summary>
        /// <param name="context">The application.</param>
        public void Init(HttpApplication context)
        {
            context.BeginRequest += (sender, e) => OnBeginRequest(new HttpContextWrapper(((HttpApplication)sender).Context));
            context.EndRequest += (sender, e) => OnEndRequest(new HttpContextWrapper(((HttpApplication)sender).Context));
        }

        private static bool startupComplete;
        private static readonly object locker = new object();
        /// <summary>
        /// Exact address strings, lowercased at load and compared by ordinal equality with
        /// UserHostAddress.
        /// </summary>
        private static List<string> BannedIp = new List<string>();
        private static List<BannedIpRange> BannedIpRanges = new List<BannedIpRange>();

        public virtual void OnBeginRequest(HttpContextBase context)
        {
            if (context.Request.Url == null)
                return;

            var url = context.Request.Url.AbsolutePath.ToLower();

            // Assets and the ban page itself pass through; without the ban.htm exclusion a banned
            // client would be redirected to the ban page endlessly.
            if (!url.Contains("assets") && !url.EndsWith("ban.htm", StringComparison.OrdinalIgnoreCase))
            {
                var IP = context.Request.UserHostAddress;

                if (!String.IsNullOrEmpty(IP))
                {
                    var hit = false;

                    // Ranges are scanned only when the exact list misses, and the loop stops at
                    // the first range that contains the address.
                    if (BannedIp.Contains(IP))
                        hit = true;
                    else
                    {
                        if (BannedIpRanges.Count > 0)
                        {
                            IpAddressRange ip;

                            foreach (var range in BannedIpRanges)
                            {
                                ip = new IpAddressRange(range.From, range.To);

                                hit = ip.IsInRange(IPAddress.Parse(IP));

                                if (hit)
                                    break;
                            }
                        }
                    }

                    if (hit)
                    {
                        Logger.Log.Info(String.Format("Blocked Ip Address detected: {0}.", IP));
                        // The single-argument Redirect ends the response, so the request skips its
                        // handler.
                        context.Response.Redirect("~/ban.htm");
                    }
                }
            }
        }

        /// <summary>
        /// Called when the request ends.
        /// </summary>
        /// <param name="context">The HTTP context.</param>
        public virtual void OnEndRequest(HttpContextBase context)
        {
        }

        private void EnsureStartup()
        {
            if (!startupComplete)
            {
                lock (locker)
                {
                    if (!startupComplete)
                        startupComplete = true;
                }
            }
        }

        /// <summary>
        /// Loads the bans.
        /// </summary>
        private static void LoadBans()
        {
            // For example, base directory C:\site\ gives C:\site\\app_data\ban.xml once forward
            // slashes become backslashes.
            var xmldata = string.Format("{0}/app_data/ban.xml", AppDomain.CurrentDomain.BaseDirectory).Replace("/", "\\");

            string type = "";
            string data = "";

            // Without the file both lists stay empty, nothing is logged and every request passes.
            if (!System.IO.File.Exists(xmldata))
                return;

            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver keeps the loader from fetching external DTDs or entities that the
            // file references.
            xmlDoc.XmlResolver = null;

            xmlDoc.Load(xmldata);

            // Only direct children of the root Bans element are read; comments and nodes without a
            // type attribute are skipped.
            foreach (XmlNode node in xmlDoc.SelectSingleNode("Bans"))
            {
                if (node.NodeType != XmlNodeType.Comment)
                {
                    if (node.Attributes != null && node.Attributes["type"] != null)
                    {
                        type = node.Attributes["type"].Value.ToLower();
                        // Lowercasing makes the type attribute case-insensitive.
                        data = node.InnerText.ToLower();

                        if (type == "ip" && data.Length > 0)
                        {
                            // Duplicate single addresses are dropped; duplicate ranges are kept.
                            if (!BannedIp.Contains(data))
                                BannedIp.Add(data);
                        }

                        if (type == "range" && data.Length > 0)
                        {
                            data = data.Trim().Replace(" ", "");

                            var i = data.Split('-');

                            if (i.Length == 2)
                            {
                                BannedIpRanges.Add(new BannedIpRange
                                {
                                    From = IPAddress.Parse(i[0]),
                                    To = IPAddress.Parse(i[1])
                                });
                            }
                        }
                    }
                }
            }

            Logger.Log.Info(String.Format("Loaded {0} banned Ip.", BannedIp.Count));
            Logger.Log.Info(String.Format("Loaded {0} banned Ip range.", BannedIpRanges.Count));
        }

        private class BannedIpRange
        {
            public IPAddress From;
            public IPAddress To;
        }
    }
}
