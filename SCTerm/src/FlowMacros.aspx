<%@ Page Language="C#" EnableViewState="false" Inherits="Macros_FlowMacros" %>
