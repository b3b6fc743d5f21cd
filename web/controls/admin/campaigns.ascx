<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_admin_campaigns" %>
<div class="campaigns">
</div>
