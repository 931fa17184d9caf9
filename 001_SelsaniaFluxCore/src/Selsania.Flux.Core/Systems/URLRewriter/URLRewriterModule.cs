/*
 * HTTP module that runs the URL rewriter at a pipeline stage chosen by the configured
 * authentication mode. With forms authentication, rewriting waits until AuthorizeRequest; with
 * Windows authentication, it runs at BeginRequest. Each event builds a fresh Rewriter, so no
 * rewriter state carries from one request to the next.
 */
using System;
using System.Web;

using System.Security.Principal;
using Selsania.Flux.Core.Systems.Security;
using Selsania.Flux.Core.Services.Configuration;


namespace Selsania.Flux.Core.Systems.URLRewriter
{
    public class URLRewriterModule : IHttpModule
    {

        public void Dispose()
        {


        }


        public void Init(HttpApplication context)
        {

            // Any other mode attaches no handler, so no URL is rewritten.
            switch (FluxConfig.Authentication)
            {

                case FluxAuthenticationMode.FORMS :

                    context.AuthorizeRequest += new System.EventHandler(context_AuthorizeRequest);
                    break;

                case FluxAuthenticationMode.WINDOWS:

                    context.BeginRequest += new System.EventHandler(context_BeginRequest);
                    break;

            }

        }


        private void context_BeginRequest(object sender, EventArgs e)
        {

            HttpApplication application = (HttpApplication)sender;

            Rewriter rewriter = new Rewriter();
            rewriter.DoRewriting(application);

        }


        private void context_AuthorizeRequest(object sender, EventArgs e)
        {
            HttpApplication application = (HttpApplication)sender;

            Rewriter rewriter = new Rewriter();
            rewriter.DoRewriting(application);

        }

    }

}
