<%@ Application Language="C#" Inherits="Selnomex.Dranelia.DocumentumRemotingLayer.Global" %>
