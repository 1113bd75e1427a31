<%@ Application Inherits="Solvalix.Gemini.GeminiApp" Language="C#" %>
