<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_admin_gallery" %>
<div class="gallery">
</div>
