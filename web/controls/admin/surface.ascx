<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_admin_surface" %>
<div class="surface">
</div>
