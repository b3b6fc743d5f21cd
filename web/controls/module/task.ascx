<%@ Control Language="C#" AutoEventWireup="true" Inherits="framework_business.controls.controls_module_task" %>
<div class="task">
</div>
