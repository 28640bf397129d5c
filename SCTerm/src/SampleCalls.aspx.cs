using System;

// one option to using the code this way is to not require aspx since the visual
// output isnt required to be anything fancy. the directive for no viewstate was 
// an attmempt to speed up the process, but the directives may not even be needed

public partial class Macros_SampleCalls : System.Web.UI.Page
{
    static Macros_SampleCalls() {
    }

    private string mimeType {
        // Every content type set through here gets a UTF-8 charset appended, e.g.
        // "application/json; charset=utf-8".
        set { Response.ContentType = string.Format("{0}; charset=utf-8", value); }
    }

    private string returnText
    {
        // Sets the content type before writing so the text goes out as plain UTF-8.
        set { mimeType = "text/plain"; Response.Write(value); }
    }

    protected void Page_Load(object sender, EventArgs e) {
        // read the querystring
        String action = Request.QueryString["action"];
        String user = Request.QueryString["user"];
        String sessionKey = Request.QueryString["sessionKey"];

        // remove any extraneous text that might be on the Response before this point
        Response.Clear();

        // An unknown or missing action leaves the cleared response empty before the page ends.
        switch (action) {
            case "getMsgJson":
                SetUpJSON();
                // The message is concatenated without escaping, so a quote or backslash in it
                // would break the JSON.
                Response.Write("{\"status\":\"ok\",\"message\":\"" + GetMessage(user) + "\"}");
                break;
            case "getMsgText":
                returnText = GetMessage(user);
                break;
            default:
                // do not write anything to the response for a no-op
                break;
        }

        // end the page
        Response.End();
    }

    /// <summary>
    /// The user argument is ignored; every caller gets the same message.
    /// </summary>
    private string GetMessage(string user)
    {
        return "This is the message for the user!";
    }

    private void SetUpText() {
        SetUpResponse("text", "plain");
    }

    private void SetUpXML() {
        SetUpResponse("text", "xml");
    }

    private void SetUpJSON() {
        SetUpResponse("application", "json");
    }

    private void SetUpJScript() {
        SetUpResponse("application", "javascript");
    }

    /// <summary>
    /// Joins the two parts as "app/type", e.g. "text" and "xml" give "text/xml".
    /// </summary>
    private void SetUpResponse(string app, string type) {
        // in certain cases, to allow for a particular xml to be sent back, it would need to be "text/xml" but that likely isnt the case here
        mimeType = string.Format("{0}/{1}", app, type);
    }
}
