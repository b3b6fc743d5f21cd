<%@ Control Language="C#" AutoEventWireup="true" Inherits="framework_business.controls.controls_medical_tariffs" %>
<div class="tariffs">
</div>
