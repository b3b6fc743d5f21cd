<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_admin_promotions" %>
<div class="promotions">
</div>
