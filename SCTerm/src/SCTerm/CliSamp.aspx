<%@ Page Language="C#" Inherits="SCTerm.CliSamp" EnableViewState="false" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN" >
<HTML>
	<HEAD>
		<title>CliSamp</title>
		<meta content="Microsoft Visual Studio .NET 7.1" name="GENERATOR">
		<meta content="C#" name="CODE_LANGUAGE">
		<meta content="JavaScript" name="vs_defaultClientScript">
		<meta content="http://schemas.microsoft.com/intellisense/ie5" name="vs_targetSchema">
		<style>.info {font-family:arial;font-size:8pt; PADDING-RIGHT: 2px; PADDING-LEFT: 2px; PADDING-BOTTOM: 2px; PADDING-TOP: 2px }
	.label { FONT-SIZE: 10pt; FONT-FAMILY: arial }
 .thead {font-family:arial;font-size:10pt;font-weight:bold;background-color:#002255;color:white;}
 .tdata {font-family:arial;font-size:9pt;background-color:white;}      
		</style>
	</HEAD>
	<body MS_POSITIONING="GridLayout">
		<form id="Form1" method="post" runat="server">
			<DIV class="info" style="DISPLAY: inline; Z-INDEX: 101; LEFT: 440px; WIDTH: 224px; POSITION: absolute; TOP: 16px; HEIGHT: 128px"
				ms_positioning="FlowLayout">This sample demonstrates control and interaction 
				between the emulation iFrame and other iFrames sharing the same browser.<BR>
				<BR>
				The values displayed on this frame will be "auto-keyed" to fields in the 
				emulation frame.<BR>
				<BR>
				Invoice information will appear below from the invoices screen.</DIV>
			<DIV style="DISPLAY: inline; FONT-WEIGHT: bold; FONT-SIZE: 14pt; Z-INDEX: 102; LEFT: 8px; WIDTH: 424px; FONT-FAMILY: arial; POSITION: absolute; TOP: 16px; HEIGHT: 32px"
				ms_positioning="FlowLayout">Screen Viewer Client-Side Integration Sample</DIV>
			<DIV class="label" style="DISPLAY: inline; Z-INDEX: 103; LEFT: 48px; WIDTH: 112px; POSITION: absolute; TOP: 64px; HEIGHT: 24px; TEXT-ALIGN: right"
				ms_positioning="FlowLayout">User ID:</DIV>
			<INPUT style="Z-INDEX: 104; LEFT: 168px; WIDTH: 88px; POSITION: absolute; TOP: 64px; HEIGHT: 24px"
				type="text" maxLength="8" size="9" value="demouser" name="userID">
			<DIV class="label" style="DISPLAY: inline; Z-INDEX: 105; LEFT: 48px; WIDTH: 112px; POSITION: absolute; TOP: 96px; HEIGHT: 24px; TEXT-ALIGN: right"
				ms_positioning="FlowLayout">Password:</DIV>
			<INPUT style="Z-INDEX: 106; LEFT: 168px; WIDTH: 88px; POSITION: absolute; TOP: 96px; HEIGHT: 24px"
				type="text" maxLength="8" size="9" value="PASSWORD" name="passWord">
			<DIV class="label" style="DISPLAY: inline; Z-INDEX: 107; LEFT: 48px; WIDTH: 112px; POSITION: absolute; TOP: 144px; HEIGHT: 24px; TEXT-ALIGN: right"
				ms_positioning="FlowLayout">Company:</DIV>
			<INPUT style="Z-INDEX: 108; LEFT: 168px; WIDTH: 24px; POSITION: absolute; TOP: 144px; HEIGHT: 24px"
				type="text" maxLength="2" size="1" value="50" name="company">
			<DIV class="label" style="DISPLAY: inline; Z-INDEX: 109; LEFT: 48px; WIDTH: 112px; POSITION: absolute; TOP: 176px; HEIGHT: 24px; TEXT-ALIGN: right"
				ms_positioning="FlowLayout">Account or Policy:</DIV>
			<INPUT style="Z-INDEX: 110; LEFT: 168px; WIDTH: 80px; POSITION: absolute; TOP: 176px; HEIGHT: 24px"
				type="text" maxLength="10" size="8" value="12345678" name="account">
			<DIV style="Z-INDEX: 111; LEFT: 280px; WIDTH: 384px; POSITION: absolute; TOP: 160px; HEIGHT: 352px"
				ms_positioning="FlowLayout" class="info"><span id="invoiceInfo"></span></DIV>
		</form>
	</body>
</HTML>
