<%@ Page Language="C#" AutoEventWireup="false" Inherits="SCTerm.Welcome" CodeFile="Welcome.aspx.cs" %>
<!DOCTYPE html>
<html>
	<head>
		<title></title>
		<script type="text/javascript">
		<%=domainSetting%>
		<%=TranslateResourceString(0)%>
		</script>
	</head>
	<body>
