<%@ Control Language="C#" AutoEventWireup="true" Inherits="framework_library.xControls.controls_admin_templates" %>
<div class="templates">
</div>
