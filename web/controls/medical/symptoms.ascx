<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_medical_symptoms" %>
<div class="symptoms">
</div>
