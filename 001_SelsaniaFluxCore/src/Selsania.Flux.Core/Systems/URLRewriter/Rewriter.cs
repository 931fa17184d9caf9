/*
 * Maps friendly request paths onto CMS template pages, using the host name to pick a domain
 * mapping that supplies the homepage and the root of the content tree. RewriteFromHome serves a
 * mapping's homepage by transferring to its template. DoRewriting ignores physical files and
 * non-.aspx requests, then tries in turn the path under the mapping's root page, the path with no
 * root, and a trailing numeric node id. A match rewrites to the node type's Template, with the
 * original query string and nodeid appended, and ResolveUrl expands any leading "~".
 */
using System;
using System.Web;
using System.IO;
using Selsania.Flux.Core.Systems.CMS;
using Selsania.Flux.Core.Systems.CMS.Mappings;
using Selsania.Flux.Core.Systems.Registry;

namespace Selsania.Flux.Core.Systems.URLRewriter
{
    /// <summary>
    /// An URL sanitizer class, serves spidable URLs to each CMS page or controller.
    /// </summary>
    public class Rewriter
    {

        /// <summary>
        /// Returns quietly when the host has no mapping or the mapping has no current homepage. It
        /// throws when the homepage's type or its Template field is missing. Server.Transfer is
        /// called with preserveForm set to false, so the incoming form values are not carried over.
        /// </summary>
        public void RewriteFromHome(HttpContext context)
        {

            string hostname = context.Request.ServerVariables["SERVER_NAME"];
            DomainMappings mappings = new DomainMappings();
            DomainMapping mapping = mappings.GetByDomain(hostname);

            if (mapping == null)
                return;

            ContentObject homePage = mapping.Homepage_Current;

            if (homePage == null)
                return;

            if (homePage.TypeTemplate == null)
                throw new Exception(
                    string.Format("Could not load {0} type",
                    homePage.FK_STypeID));

            string templatePath = homePage.TypeTemplate.Fields["Template"];
            if (templatePath == "")
                throw new Exception(string.Format("Type {0} does not have a Template key",
                    homePage.FK_STypeID));

            // Example: template "~/Templates/Page.aspx", query "a=1" and node 42 give
            // "~/Templates/Page.aspx?&a=1&nodeid=42". A template that already contains "?" only
            // gets the extra pairs appended.
            string query = "&" + context.Request.QueryString.ToString();
            query += "&nodeid=" + homePage.PK_ID.ToString();

            if (!templatePath.Contains("?")) templatePath += "?";
            templatePath += query;

            context.Server.Transfer(templatePath, false);

        }


        public void DoRewriting(HttpApplication app)
        {
            string hostname = app.Request.ServerVariables["SERVER_NAME"];
            string appPath = app.Request.ApplicationPath;
            string reqPath = app.Request.Path;
            string lastPath = reqPath;

            string queryString = app.Request.ServerVariables["QUERY_STRING"];

            // Strips the application path, ignoring case, so lookups see the site-relative part.
            // For example, appPath "/site" and path "/site/Home/About.aspx" give
            // "/Home/About.aspx". With appPath "/", the trimmed prefix is empty and the path stays
            // whole.
            if (reqPath.StartsWith(appPath, true, null))
                reqPath = reqPath.Substring(appPath.TrimEnd('/').Length);

            string filename = app.Server.MapPath(app.Request.Path);

            // Files that exist on disk are served as requested, so only missing pages are
            // rewritten.
            if (File.Exists(filename))
                return;

            // This check is case-sensitive, so a request for "About.ASPX" is not rewritten.
            if (!filename.EndsWith(".aspx"))
                return;

            // Removes the ".aspx" suffix, so "/Home/About.aspx" becomes the content path
            // "/Home/About".
            lastPath = reqPath.Substring(0, reqPath.Length - 5); //5 = .aspx length

            DomainMappings dmappings = new DomainMappings();
            DomainMapping mapping = dmappings.GetByDomain(hostname);

            // When the host has no mapping, none of the lookups below runs, not even the numeric
            // one.
            if (mapping == null)
                return;

            //Get the state to look at from the mapping
            ContentManager manager = new ContentManager();

            //Get the root page from the mapping
            ContentObject rootPage = mapping.Rootpage_Current;

            if (rootPage != null)
            {
                // First lookup: the path below the mapping's root page. The first match wins and
                // returns, so later lookups run only when earlier ones find nothing.
                ContentObject co = manager.AdxGetByPath(rootPage.PK_ID, lastPath);

                if (co != null)
                {
                    //Load its type from a numeric ID
                    if (co.TypeTemplate == null)
                        throw new Exception(
                            string.Format("Could not load {0} type",
                            co.FK_STypeID));

                    string templatePath = co.TypeTemplate.Fields["Template"];
                    if (templatePath == "")
                        throw new Exception(string.Format("Type {0} does not have a Template key",
                            co.FK_STypeID));

                    string query = "&" + queryString;
                    query += "&nodeid=" + co.PK_ID.ToString();

                    if (!templatePath.Contains("?")) templatePath += "?";
                    templatePath += query;

                    app.Context.RewritePath(ResolveUrl( app.Request.ApplicationPath, templatePath), false);
                    return;
                }
            }

            //Can we get the site from a pathless request?
            ContentObject nco = manager.AdxGetByPath(-1, lastPath);

            // Second lookup: -1 takes the place of a root page id. It also runs when the mapping
            // has no current root page, and a match is handled the same way as in the first
            // lookup.
            if (nco != null)
            {
                //Load its type from a numeric ID
                if (nco.TypeTemplate == null)
                    throw new Exception(
                        string.Format("Could not load {0} type",
                        nco.FK_STypeID));

                string templatePath = nco.TypeTemplate.Fields["Template"];
                if (templatePath == "")
                    throw new Exception(string.Format("Type {0} does not have a Template key",
                        nco.FK_STypeID));

                string query = "&" + queryString;
                query += "&nodeid=" + nco.PK_ID.ToString();

                if (!templatePath.Contains("?")) templatePath += "?";
                templatePath += query;

                app.Context.RewritePath(ResolveUrl(app.Request.ApplicationPath, templatePath), false);
                return;
            }
            


            //How about numeric-based requests
            int lastSlashAt = lastPath.LastIndexOf("/");
            // Third lookup: the segment after the last slash is read as a node id, so
            // "/Home/Pages/872" gives 872. A segment that does not parse leaves nodeID at -1, and
            // so does a literal "-1"; in both cases nothing is rewritten.
            if (lastSlashAt > -1)
            {
                string idString = lastPath.Substring(lastSlashAt + 1); //ex: Home/Pages/872, would return 872
                int nodeID = -1;
                try
                {
                    nodeID = int.Parse(idString);
                }
                catch { }

                if (nodeID != -1)
                {
                    ContentObject co = manager.AdxGetByID(nodeID);

                    // If no node has this id, the request goes through unchanged, as it does when
                    // all three lookups fail.
                    if (co != null)
                    {
                        //Load its type from a numeric ID
                        if (co.TypeTemplate == null)
                            throw new Exception(
                                string.Format("Could not load {0} type",
                                co.FK_STypeID));

                        string templatePath = co.TypeTemplate.Fields["Template"];
                        if (templatePath == "")
                            throw new Exception(string.Format("Type {0} does not have a Template key",
                                co.FK_STypeID));

                        string query = "&" + queryString;
                        query += "&nodeid=" + co.PK_ID.ToString();

                        if (!templatePath.Contains("?")) templatePath += "?";
                        templatePath += query;

                        app.Context.RewritePath(ResolveUrl(app.Request.ApplicationPath, templatePath), false);
                    }

                }

            }


        }

        //from http://support.microsoft.com/kb/307996
        internal static string ResolveUrl(string appPath, string url)
        {
            // Is it already an absolute URL?
            if (url.Length == 0 || url[0] != '~')
                return url;

            // Is it just the "~"?
            if (url.Length == 1)
                return appPath;

            // Is it of the form "~/page.aspx"?
            if (url[1] == '/' || url[1] == '\\')
            {
                // Examples: appPath "/site" with "~/x.aspx" gives "/site/x.aspx", while appPath
                // "/" gives "/x.aspx" rather than "//x.aspx". A backslash after the tilde is
                // treated like a slash.
                if (appPath.Length > 1)
                    return appPath + "/" + url.Substring(2);
                else
                    return "/" + url.Substring(2);
            }

            // It must be of the form "~page.aspx".
            if (appPath.Length > 1)
                return appPath + "/" + url.Substring(1);
            else
                return appPath + url.Substring(1);

        }
    }
}
