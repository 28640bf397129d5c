<%@ WebService Language="C#" Class="SCTerm.SCTerm" %>
