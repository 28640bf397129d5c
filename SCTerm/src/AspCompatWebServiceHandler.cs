/*
 * Runs an ASMX web-service request inside an ASP-compatible page. The async handler methods go
 * through the page's AspCompat begin/end pair. OnInit has the standard web-service handler factory
 * build a handler for the request's method and path, runs that handler, and then ends the request.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.Configuration;

public class AspCompatWebServiceHandler : System.Web.UI.Page, IHttpAsyncHandler, IHttpHandler, IRequiresSessionState
{
    protected override void OnInit(EventArgs e)
    {
        System.Web.Services.Protocols.WebServiceHandlerFactory fac = new System.Web.Services.Protocols.WebServiceHandlerFactory();
        IHttpHandler th = fac.GetHandler(this.Context, Context.Request.HttpMethod, Context.Request.FilePath, Context.Request.PhysicalPath);
        th.ProcessRequest(Context);
        Context.ApplicationInstance.CompleteRequest();
    }

    public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb,
        Object extraData)
    {
        return AspCompatBeginProcessRequest(context, cb, extraData);
    }
    public void EndProcessRequest(IAsyncResult result)
    {
        AspCompatEndProcessRequest(result);
    }
}
