<%@ Control Language="C#" AutoEventWireup="true" Inherits="framework_business.controls.controls_module_calendar" %>
<div class="calendar">
</div>
