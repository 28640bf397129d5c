<%@ Page Language="C#" AutoEventWireup="false" Inherits="SCTerm.Welcome" %>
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
