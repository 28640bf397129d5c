<%@ Application Inherits="SCTerm.Global" Language="C#" %>
