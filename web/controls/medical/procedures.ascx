<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_medical_procedures" %>
<div class="procedures">
</div>
