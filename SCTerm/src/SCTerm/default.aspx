<!DOCTYPE html>
<%@ Page codefile="default.aspx.cs" EnableViewState="false" Inherits="SCTerm._FVdefault" %>
<%@Register TagPrefix="SCWC" Namespace="Privitec.JalleBex" Assembly="JalleBex"%>
<%
	bool success = false;
	String errs = "";
	bool cont = Request.Params["continue"]=="1";

	foreach(String key in Request.Params.AllKeys) {
		if (key == null || key.Length < 2) continue;
		if (cont) {
				if (key.ToLower()=="querystring") continue;
		}
		else if (success) break;
      
		String kp = key.Substring(0, key.Length - 1).ToLower();
		if (Helper.validQSKeys.IndexOf(kp.Substring(0,1))==-1) continue; //qs entering emulation must be one of character v w x y z
		if (Request.Params[key]=="")continue; //they only fill in if they were there and are now (getting filled in server)
    if (kp == "gz") kp = key;
		if (!Helper.VarIsPresent(kp)) continue;
		String oldVal = Helper.GetVar(kp);

    String value = Common.IsCookieLegal(Request.Params[key]) ? Request.Params[key] : Common.CookieSubstitute(Request.Params[key], Helper.GetVar("ViewerUID"));
    Support.Set(kp,value);
    if (value.Length == 0) continue;

    if (cont ) {
			if (kp.Length >= 6)
				continue; //don't see it in url

			//reset key back to before, in case some are different:
			Support.Set(kp, oldVal);
			continue; //don't worry about values of errs though
		} 
    if (kp.Length < 6)
        continue; //don't bother if this is from url
    if (kp == "qstring") {
      Helper.CreateEmuVarsFromQstring();
      continue;
    }
    if (kp == "qstringw")
      Helper.CreateEmuVarsFromQstring(false, true);
    
    if (kp == "qstringm") {
      Helper.CreateEmuVarsFromQstringM();

    }
    if (kp == "gz") {
      Helper.CreateEmuVarsFromQstringGz(key);
    }

  }
				
   
 
	String stat = "";
	String iP = Request.ServerVariables.Get("HTTP_HOST");
	String port = Request.ServerVariables.Get("SERVER_PORT");
	String proto = Request.ServerVariables.Get("SERVER_PROTOCOL");

	//freshly start viewer if get here and none of our required keys are in support (i.e. check before call set)
	bool freshStart = false;
  Boolean eeErrorLog = false;

	if (!cont) {

		//get ip etc:
		if (iP.Length==0) iP="127.0.0.1";
    String proxyIP = null;
    if (Helper.VarIsPresent("PROXY_IP")) proxyIP = Helper.GetVar("PROXY_IP");

		//then if there and this is fresh start clear it out
		if (iP!=Helper.GetVar("VIEWERIP")) {
			freshStart = true;
			Helper.ClearQueryStringVars();//have to fresh start if switching back and forth
      if (Helper.VarIsPresent("PROXY_IP")) 
          Support.Set("PROXY_IP",proxyIP);
		}
		Support.Set("VIEWERIP",iP);
		Support.Set("VIEWERPORT",port);
		Support.Set("VIEWERPROTO",proto);
    bool online = false;
    if (!freshStart) {
      if (Helper.VarIsPresent("ONLINEFILES")) {
        String sOnline = Helper.GetVar("ONLINEFILES");
        if (sOnline == "" || sOnline == "1" || sOnline == "t" || sOnline == "T" || sOnline == "true" || sOnline == "True" || sOnline == "on" || sOnline == "On") { // GS8-4 online files by default
          online = true;
          Support.LIKE_OFFLINE = false;
        }
      }
      else if (!Support.LIKE_OFFLINE) {
        online = true;
      }
      if (!online) {
        Support.OFFLINE_URL = Helper.GetUrlPath();
      }
      errs = Helper.Set(null, online);	//do own preset that is client specific
    }
    else {
      eeErrorLog = Helper.VarIsPresent("PPKLOG") ? Helper.GetVar("PPKLOG")!="" : false; // may have come in from startup /Add ?
      bool hasDevice = Helper.VarIsPresent("CLIENTDEVICE");
      String deviceName = hasDevice ? Helper.GetVar("CLIENTDEVICE") : "";
      bool hasOption = Helper.VarIsPresent("CLIENTOPTIONS");
      String optionSpec = hasOption ? Helper.GetVar("CLIENTOPTIONS") : "";
      if(hasDevice || hasOption) {
        errs = Helper.SetDeviceFonts(deviceName, optionSpec);
        if (errs == Helper.DEVICE_ERR_SENTINEL) { // couldn't switch devices
          errs = ""; // device set or no device specified, so ignore
        } 
      }
        if (Helper.VarIsPresent("ONLINEFILES")) {
          String sOnline = Helper.GetVar("ONLINEFILES");
          if (sOnline == "" || sOnline == "1" || sOnline == "t" || sOnline == "T" || sOnline == "true" || sOnline == "True" || sOnline == "on" || sOnline == "On") { // GS8-4 online files by default
            online = true;
            Support.LIKE_OFFLINE = false;
          }
        } 
      

      String emuName = Support.EMUNAME;
      if (Helper.VarIsPresent("EMUNAME")) {
        emuName = Helper.GetVar("EMUNAME");
        if (emuName != Support.EMUNAME)
          Helper.readConfigurationFile(); // breaks the statics if you fix them
      }

          
      if (!string.IsNullOrEmpty(errs) || !Helper.InitSync(online, false, eeErrorLog)) { // clobbers cookies
        int tw = 60;
				if (tw < 10000) tw *= 10000;//hundred microseconds
				Session.Timeout = Math.Min((int)(tw / 600000), Session.Timeout);
				Session.RemoveAll();
				stat = "<program_error>" + Support.EMUERROR;
			}
		}
	}

	String pre = "";
	if (freshStart) {
		//need to warn as new frame etc
		pre = "Refreshing Viewer--Clearing out Existing Connections";
		if (Request.Browser != null && !Request.Browser.Crawler) {
			if (Request.Browser.JavaScript) {//can only be stopping and restarting viewer--"_self" handle that?
        // if this is from offline GS8-4 failsurl back to off line...
        String url = Helper.GetUrlPath(true);
        pre += " (url="+url+")";
				String jsUrl = HttpUtility.JavaScriptStringEncode(url);
				Response.Write("<script type=\"text/javascript\">top.window.viewerShow(\"continue=1&querystring=1\",\"" + HttpUtility.JavaScriptStringEncode(Helper.GetVar("VIEWERIP")) + "\",\"" + HttpUtility.JavaScriptStringEncode(Helper.GetVar("VIEWERPORT")) + "\",\"" + HttpUtility.JavaScriptStringEncode(Helper.GetVar("VIEWERPROTO")) + "\");\r\n "+
          "var newUrl = \"" + jsUrl + "\";"+
          "\t\t\twindow.CallServerApp({reqType:'sendsmessagedirect',ppkCom:'RESETSERVER',outputOption:'noreply',newUrl:newUrl,url:\""+jsUrl+"\",target:\"_self\"});\r\n</script>");//app should close and restart

				Response.Write("");
			}
		}
	}
	else if (Helper.MissingParameterCount > 0) {
		String myPre = "Missing Keys Required to Start: ";
		String qs = Request.QueryString.ToString();
		if (Helper.MissingParameterCount < 2 && myPre + Helper.MissingParameters == qs)
			if (stat.Length==0 && !freshStart && !IsPostBack) {
				errs = myPre + Helper.MissingParameters;
		}
		else errs = myPre + Helper.MissingParameters + "<BR>Query String (i.e. portion of the URL after \"?\"): ("+qs+")";
	}

	Response.Write(stat);
%>
<html>
<head>
	<title>FVpure HTML5 Emulation of Privitec Viewer</title>
	<script language="JavaScript">
<!-- GS8-4 assume if non-https then 1)we are offline 2) don't hide urls. want to show when supporting offline files
if ( top.window.location.href.toLowerCase().indexOf('https:') == -1 )
	top.window.doHideUrlStuff = false;
//-->
	</script>
</head>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<body style="background-color:white">
	<h5 align="center">
		<%=Support.WhenMessage%>
		<%=(!Support.shutDown) ? "<hr> If you are seeing this message, please note that the above may have resulted " +
		"\r\n in an Error, such as access denied, depending on the permissions granted to your organization." +
		"<br />Please contact your local Privitec Viewer Administrator for more information" :
		"<hr>Please close this Browser Window."%>
	</h5>

<form id="SCForm" method="post" runat="server">
			<SCWC:SCPassThru id="SCPassThru" Username="" Runat="server"></SCWC:SCPassThru>
</form>
	<%
		//GS8-3 switched to this ppk
      if (stat.Length == 0 && !string.IsNullOrEmpty(errs) && !errs.Contains(Helper.DEVICE_ERR_SENTINEL)) { // don't stop over device error, but want to log there
			String msg = Support.BeautifyMessage(errs);
			Response.Write("<script type=\"text/javascript\">window.CallServerApp({ppk:'cLogAppError',ppkParam2:'" + Common.EncodeJs(msg) + "',reqType:'sendsmessagedirect',ppkCom:'F|VLOG|STARTUP|||||'});</script>");
			Response.Write("\r\n<!--");//if more is appended to ppk, it will cause errors now (2009-9-24)
			Response.Write("\r\n-->");
		}
	
	%>
