<%@ Control Language="C#" AutoEventWireup="true" Inherits="framework_business.controls.controls_module_featuredProducts" %>
<div class="featuredProducts">
</div>
