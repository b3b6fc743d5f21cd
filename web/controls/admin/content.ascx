<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_admin_content" %>
<div class="content">
</div>
