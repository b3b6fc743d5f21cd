<%@ Control Language="C#" AutoEventWireup="true" Inherits="framework_business.controls.controls_module_cart" %>
<div class="cart">
</div>
