<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_medical_icd10" %>
<div class="icd10">
</div>
