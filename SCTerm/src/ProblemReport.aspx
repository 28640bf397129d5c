<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProblemReport" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
	<title>Privitec Viewer Problem Report</title>
	<script type="text/javascript">
		function GrabInfo()
		{
			var helpIconElem = parent.document.getElementById('fvHelpIcon'),
				userInfoElem = document.getElementById('UserInfo'),
				wsLogElem = document.getElementById('WSLog'),
				statsElem = document.getElementById('Statistics'),
				clogs=parent.GetClogs(),
				userInfo = (helpIconElem) ? helpIconElem.title : '?';
			if (userInfoElem)
				userInfoElem.value = userInfo;
			if (wsLogElem)
				wsLogElem.value = clogs;
			if (statsElem)
				statsElem.value = parent.GetStats();
		}
	</script>
</head>
<body style="font-family:'Segoe UI', Tahoma, Geneva, Verdana, sans-serif;color:white;background-color:#333344" onload="GrabInfo()">
    <form id="form1" runat="server" onsubmit="parent.ProbReportHide()">
		 <input type="hidden" name="WSLog" id="WSLog" />
		 <input type="hidden" name="UserInfo" id="UserInfo" />
		 <input type="hidden" name="Statistics" id="Statistics" />
    <div>
		 <span>Please Describe the Problem You Just Had then Click on Submit</span>
		 <asp:TextBox ID="txtProblem" runat="server" Height="200px" TextMode="MultiLine" Width="100%"></asp:TextBox>
		 <div style="float:right;padding-right:5px;margin-top:8px;">
			 <div style="display:inline-block; float:left;margin-right:20px;">
				 <span style="">Email (optional):</span>
				 <asp:TextBox ID="txtEmail" runat="server" Width="250px"></asp:TextBox>
			 </div>
			 <asp:Button ID="btnSubmit" runat="server" Text="Submit" onclick="btnSubmit_Click" />
			 <asp:Button ID="btnCancel" Style="margin-left:10px;" runat="server" Text="Cancel" onclick="btnCancel_Click" />
		 </div>
    </div>
    </form>
</body>
</html>
