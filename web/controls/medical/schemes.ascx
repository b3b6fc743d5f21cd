<%@ Control Language="C#" AutoEventWireup="true" Inherits="framework_business.controls.controls_medical_schemes" %>
<div class="schemes">
</div>
