<%@ Control Language="C#" AutoEventWireup="true" Inherits="framework_business.controls.controls_admin_loyaltygroups" %>
<div class="loyaltygroups">
</div>
