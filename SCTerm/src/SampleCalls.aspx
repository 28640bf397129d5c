<%@ Page EnableViewState="false" Language="C#" Explicit="true" Strict="true" Inherits="Macros_SampleCalls"%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html><head>
    <title>Dummy HTML Doc</title>
</head>
<body>
<!-- this document is never sent as the code always sends JSON-->
</body>
</html>
