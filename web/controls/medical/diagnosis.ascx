<%@ Control Language="C#" AutoEventWireup="true" Inherits="framework_business.controls.controls_medical_diagnosis" %>
<div class="diagnosis">
</div>
