<%@ Application Language="C#" Inherits="KafaalaSystem.Global" %>
