<%@ Page Language="C#" AspCompat="true" Inherits="SCTerm._FVdefault" %>
<!DOCTYPE html>
<html>
	<head>
		<title><%= TranslateResourceString(312)%></title>
		<script type="text/javascript"><%= SCHeaderJS()%></script>
	</head>
	<body>
		<%=TranslateResourceString(594) %>
		<form id="SCForm" method="post" onsubmit="return parent.SCCheckSubmit(em)" runat="server">
			<ASP:SCPassThru 
				id="SCPassThru" 
				style="Z-INDEX: 103; LEFT: 0px; POSITION: absolute; TOP: 0px" 
				runat="server" 
				Height="100%" 
				Width="100%" 
				BorderWidth="5" 
				CssClass="TBG"
				RightColumn="132"
				RightRow="43">
			</ASP:SCPassThru>
		</form>
	</body>
</html>
