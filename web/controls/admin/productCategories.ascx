<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_admin_productCategories" %>
<div class="productCategories">
</div>
