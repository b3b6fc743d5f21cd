<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_sales_items" %>
<div class="items">
</div>
