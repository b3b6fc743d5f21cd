<%@ Control Language="C#" AutoEventWireup="true" Inherits="framework_business.controls.controls_admin_projects" %>
<div class="projects">
</div>
