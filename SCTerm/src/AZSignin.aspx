<%@ Page Language="C#" Inherits="AZSignin" Title="Azure AD Sign In" EnableViewState="false" %>
<!DOCTYPE html>
<html>
	<head>
		<title>Azure Active Directory Sign In</title>
		<script type="text/javascript">
			var newWin,
				loadRetries = 0;

			function inIframe()
			{
				try
				{
					return window.self !== window.top;
				} catch (e)
				{
					return true;
				}
			}

			function AjaxCall(url, fnReady)
			{
				var oXH;
				if (window.XMLHttpRequest)
				{
					oXH = new XMLHttpRequest()
					if (oXH.overrideMimeType)
						oXH.overrideMimeType('text/plain');
				}
				else
					oXH = new ActiveXObject("Msxml2.XMLHTTP");

				try
				{
					oXH.open("GET", url, true);
					oXH.onreadystatechange = function ()
					{
						if (oXH.readyState == 4)
						{
							if (fnReady)
								fnReady(oXH.responseText)
						}
					};
					oXH.send(null);
					return true;
				}
				catch (e)
				{
					alert('Web Service call to manage AZAD Signin failed (' + e.message + ')');
				}
				return false;
			}


			function PopupCenter(url, title, w, h, fnReady)
			{
				// Fixes dual-screen position                         Most browsers      Firefox
				var dualScreenLeft = window.screenLeft != undefined ? window.screenLeft : screen.left,
					dualScreenTop = window.screenTop != undefined ? window.screenTop : screen.top,
					left, top, width, height;

				width = window.innerWidth ? window.innerWidth : document.documentElement.clientWidth ? document.documentElement.clientWidth : screen.width;
				height = window.innerHeight ? window.innerHeight : document.documentElement.clientHeight ? document.documentElement.clientHeight : screen.height;

				left = ((width / 2) - (w / 2)) + dualScreenLeft;
				top = ((height / 2) - (h / 2)) + dualScreenTop;
				window.setTimeout(function ()
				{
					newWin = window.open(url, title, 'menubar=no,resizable=yes,scrollbars=yes, width=' + w + ', height=' + h + ', top=' + top + ', left=' + left);
					if (fnReady)
						fnReady(newWin);
				}, 200);
					
			}

			function CheckAZWin()
			{
				if (inIframe())
				{
					AjaxCall('AZSignin.aspx?request=AZADPopup',
						function (url)
						{
							PopupCenter(GetFullUrl('AZSigninControl.html?popup=yes'), '_blank', 1000, 800,
								function (winHandle)
								{
									window.setTimeout(function () { LoadAZSignin(winHandle, url) }, 100);
								});
						});
				}
				else
					SwitchDoc('AZSignin.aspx?request=AZADNoFrame');
			}

			function LoadAZSignin(winHandle, url)
			{
				if (!winHandle.LoadAZSignin)
				{
					loadRetries++;
					if (loadRetries>20)
					{
						alert("Failure to set Child Window to Azure Active Directory Sign-In Page--please contact Technical Support for help in resolving this problem");
						return;
					}
					window.setTimeout(function () { LoadAZSignin(winHandle, url) }, 200);
					return;
				}
				winHandle.LoadAZSignin(url);
				window.setTimeout(CheckSignin, 1000);

			}

			function GetFullUrl(newDoc)
			{
				var nowDoc = window.location.href,
					lastSlash = nowDoc.lastIndexOf('/');
				return nowDoc.substr(0, lastSlash + 1) + newDoc;
			}

			function SwitchDoc(newDoc)
			{
				window.location = GetFullUrl(newDoc);
			}

			function CheckSignin()
			{
				try
				{
					AjaxCall('AZSignin.aspx?request=AZCheck',
						function (status)
						{
							if (status == 'OK')
								SwitchDoc('');
							else
								window.setTimeout(CheckSignin, 500);
						});
				}
				catch(e)
				{
					window.setTimeout(CheckSignin, 500);
				}
			}
		</script>
	</head>
	<body style="margin:0;padding:0;background-color:#40404F;" onload="CheckAZWin()">
		<img id="logo" alt="Privitec Viewer Pure Web Terminal Emulation" src="img/FVpureLogo.png" hspace="0" height="40" width="530" 
				  style="margin-left:10px;margin-top:10px"/>
		<div style="margin-top:200px;margin-bottom:200px;margin-left:20%;margin-right:20%;color:white;font-family:'Segoe UI', Tahoma, Geneva, Verdana, sans-serif;font-size:larger;">
			Signing In to Azure Active Directory is Required--If you do not see a Pop-Up Azure Sign-In Window, please <span onmouseup="CheckAZWin()" style="cursor:pointer;color:#00ffff">Click Here...</span>
		</div>
	</body>
</html>
