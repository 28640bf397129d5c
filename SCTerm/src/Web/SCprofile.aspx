<%@ Page Language="C#" AutoEventWireup="true" Inherits="SCTerm.SCprofile" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
	<title>Privitec Viewer</title>
<%= DomainScript() %>
		<script type="text/javascript">
			var topReloading = false,
				 myVer = '<%= Privitec.JalleBex.SCWebSvc.FVTermVersion %>';
			function topReload() {
				top.reload();
				if(!top.webSvr && top == viewer.parent.opener)
					viewer.showError3(true);
				else
					viewer.showError4(true);
			}
		</script>
<%= HeadScript() %>
	</head>
	<body onload="InitSettings()" bgcolor="#9C9C9C" topmargin="0"
		leftmargin="0" bottommargin="0" style="margin:0;padding:0;background-color:#9C9C9C;">
		<%=DocBody() %>
	</body>
</html>
