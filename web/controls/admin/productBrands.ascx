<%@ Control Language="C#" AutoEventWireup="true" Inherits="framework_library.xControls.controls_admin_productBrands" %>
<div class="productBrands">
</div>
