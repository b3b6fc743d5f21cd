/*
 * Generates the markup of one surface's own user control. BuildControl reads the skeleton
 * surface.ascx, hands it to SurfaceMarkupBuilder, and writes the result into the same folder under
 * the surface's name. The builder loads the surface's active fields in sequence order, renders the
 * view section, the form section and the filters, and then swaps each skeleton marker for its
 * markup. Every server ID comes from one shared reserved set, seeded with the skeleton's IDs and
 * the class's member names, so the order of rendering decides which control keeps a plain ID and
 * which gets an "x2" suffix. Register directives are gathered while the form renders, so the
 * REGISTER marker is filled only after the sections are built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using framework_business;
using framework_library;

/// <summary>BuildControl: writes a surface's own .ascx from the skeleton surface.ascx and the surface's field rows.</summary>
public partial class controls_surface_surface
{
    /// <summary>Replaces the skeleton's markers with the markup of the surface's fields and writes ~/controls/surface/{name}.ascx (public: the canvas page calls it too).</summary>
    public void BuildControl(oSurface surface)
    {
        // The skeleton is read again on each call, so an edit to surface.ascx reaches the next
        // generated control.
        string skeleton = File.ReadAllText(Server.MapPath(surfacePath + "surface.ascx"));
        // The skeleton is passed twice: the constructor takes the IDs it already uses, and Build
        // replaces its markers.
        string markup = new SurfaceMarkupBuilder(surface, skeleton, Server.MapPath("~/controls/module/")).Build(skeleton);
        // WriteAllText replaces any earlier file of that name, so each build regenerates the whole
        // control from the current field rows.
        File.WriteAllText(Server.MapPath(surfacePath + surface.name + ".ascx"), markup);
    }

    /// <summary>
    /// Produces the markup of one surface. All IDs of one .ascx share one naming scope (the panels and update panels
    /// are not naming containers), so every server ID goes through Id(), which keeps it unique.
    /// </summary>
    private sealed class SurfaceMarkupBuilder
    {
        /// <summary>
        /// ViewField handles type 11 before it checks this list, so only the other types render
        /// nothing in the view. ChildGrid's single-item panel skips every type listed here.
        /// </summary>
        private static readonly int[] layoutTypes = { 1, 2, 11, 12, 13, 16, 24 };       // no value of their own
        /// <summary>
        /// This is the layout types plus 28 (module controls). The list picks the main grid's
        /// columns, a child grid's columns and the filter fields.
        /// </summary>
        private static readonly int[] nonPivotTypes = { 1, 2, 11, 12, 13, 16, 24, 28 };  // no grid column or filter
        /// <summary>
        /// Type 25 renders one control per entry. The loop numbers them from 1, so their IDs are
        /// the field's ID plus 1 to 6.
        /// </summary>
        private static readonly string[] addressParts = { "Street", "City", "Province", "Postal code", "Country", "Mobile" };
        /// <summary>
        /// Every image div uses this style: the form's upload div, a related field's div and the
        /// view div.
        /// </summary>
        private const string imageStyle = "width:200px;height:150px;background-size:contain;background-repeat:no-repeat;";
        /// <summary>
        /// This field is left out of every grid's columns and is rendered hidden among the view
        /// labels. In the form it is skipped when it is type 4.
        /// </summary>
        private const string parentItemField = "ParentSurfaceItemId";

        private readonly oSurface surface;
        private readonly List<oSurfaceField> fields;
        /// <summary>
        /// Maps recId to field for ParentOf. It holds only this surface's active fields, so a
        /// parent outside that set counts as missing.
        /// </summary>
        private readonly Dictionary<int, oSurfaceField> byId = new Dictionary<int, oSurfaceField>();
        /// <summary>
        /// A field whose action is AFFECTSHOWHIDE is a target and gets a server wrapper div. The
        /// recId in its actionSource marks a source, whose control posts back to
        /// ShowHideSource_Changed.
        /// </summary>
        private readonly HashSet<int> showHideSources = new HashSet<int>(), showHideTargets = new HashSet<int>();
        /// <summary>
        /// Holds every ID handed out so far and compares them ignoring case, so "Name" and "name"
        /// cannot both be taken.
        /// </summary>
        private readonly HashSet<string> ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, string> primary = new Dictionary<int, string>();   // field recId -> the ID of its own control
        /// <summary>
        /// Holds the member names of the class. Unlike ids, this set compares with case.
        /// </summary>
        private readonly HashSet<string> members;
        private readonly Dictionary<int, List<oSurfaceLookup>> lookups = new Dictionary<int, List<oSurfaceLookup>>();
        /// <summary>
        /// Collects Register directives for module controls as Module finds them. Build places them
        /// at the REGISTER marker.
        /// </summary>
        private readonly StringBuilder register = new StringBuilder();
        /// <summary>
        /// Holds the module names already registered, so each module gets one directive however
        /// many fields use it.
        /// </summary>
        private readonly HashSet<string> registered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly string moduleDir;
        private readonly bool stud;

        /// <summary>
        /// The skeleton is read here only for its IDs. moduleDir is the physical folder where
        /// Module looks for .ascx files.
        /// </summary>
        public SurfaceMarkupBuilder(oSurface surface, string skeleton, string moduleDir)
        {
            this.surface = surface;
            this.moduleDir = moduleDir;
            // True when the setup code is "STUD-1". Its only effect here is that the address
            // type's second part renders as a DropDownList.
            stud = handler.ReturnSetup(false).code == "STUD-1";
            // Only active fields are loaded, in sequence order. That order sets both the rendering
            // order and which of two same-named fields keeps the plain ID.
            fields = Rows<oSurfaceField>("surfaceId,isActive", surface.recId + ",1", "sequence");
            foreach (oSurfaceField f in fields)
            {
                byId[f.recId] = f;
                if (f.actionType == (int)oSurfaceAction.enumActionType.AFFECTSHOWHIDE)
                {
                    showHideTargets.Add(f.recId);
                    showHideSources.Add(f.actionSource);
                }
            }
            // the skeleton's own IDs, and the class's member names (a control field must not hide a member)
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(skeleton, "\\bID\\s*=\\s*\"([^\"]+)\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                ids.Add(m.Groups[1].Value);
            // Without DeclaredOnly, GetMembers also returns inherited public and protected
            // members. For example, a field named "BuildControl" gets the ID "BuildControlx2".
            members = new HashSet<string>(typeof(controls_surface_surface).GetMembers(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static).Select(m => m.Name));
            // the fields' own IDs (their names) first, in sequence order: no other part takes them, and a repeated name gets "x2"
            foreach (oSurfaceField f in fields)
                primary[f.recId] = Id(N(f));
        }

        public string Build(string skeleton)
        {
            // the view goes first so its labels keep their IDs; a child grid's form panel then skips labels already used
            string view = Section(false), form = Section(true), filters = Filters();
            // These are the main grid's columns: types outside nonPivotTypes, minus image (17),
            // textarea (20) and the parent link field. The head, row and footer cells all use this
            // one list, so their cell counts match.
            List<oSurfaceField> columns = fields.Where(f => !nonPivotTypes.Contains(f.surfaceFieldTypeId) && f.surfaceFieldTypeId != 17
                && f.surfaceFieldTypeId != 20 && f.surfaceFieldName != parentItemField).ToList();
            // register is read here, after Section(true) has made every Module call. TrimEnd drops
            // the last directive's newline.
            return skeleton.Replace("<%--REGISTER--%>", register.ToString().TrimEnd())
                .Replace("<%--FILTERS--%>", filters)
                .Replace("<%--GRIDHEAD--%>", HeadCells(columns))
                .Replace("<%--GRIDROW--%>", RowCells(columns))
                .Replace("<%--GRIDFOOT--%>", GridFoot(columns))
                .Replace("<%--FORM--%>", form)
                .Replace("<%--VIEW--%>", view);
        }

        /// <summary>
        /// Only a type-1 field at the top level is a tab. A nested type-1 field is neither a tab
        /// nor a group and renders nothing in the form or the view.
        /// </summary>
        private static bool IsTab(oSurfaceField f) => f.surfaceFieldTypeId == 1 && f.parentId == 0;
        /// <summary>
        /// Groups do not nest: ParentOf sends a group whose parent is another group to the top
        /// level.
        /// </summary>
        private static bool IsGroup(oSurfaceField f) => f.surfaceFieldTypeId == 2 || f.surfaceFieldTypeId == 16;

        /// <summary>The recId of the tab or group the field is shown in, or 0 (top level) when that parent is missing.</summary>
        private int ParentOf(oSurfaceField f)
        {
            oSurfaceField p;
            // "Missing" covers a parentId absent from the active fields and a field that names
            // itself as its parent.
            if (f.parentId == 0 || !byId.TryGetValue(f.parentId, out p) || p == f)
                return 0;
            // A tab takes any field, but a group takes only non-groups. A field under a plain
            // field, or a group under a group, falls back to 0. For example, a group with parentId
            // 5, where field 5 is a group, shows at the top level. This also keeps Item's
            // recursion one group deep.
            return IsTab(p) || (IsGroup(p) && !IsGroup(f)) ? p.recId : 0;
        }

        private IEnumerable<oSurfaceField> Children(int parentId) => fields.Where(f => !IsTab(f) && ParentOf(f) == parentId);

        /// <summary>
        /// The view (form false) and the form share one layout: top-level items first, then a tab
        /// strip and one pane per tab.
        /// </summary>
        private string Section(bool form)
        {
            StringBuilder sb = new StringBuilder();
            foreach (oSurfaceField f in Children(0))
                Item(sb, f, form);
            List<oSurfaceField> tabs = fields.Where(IsTab).ToList();
            if (tabs.Count == 0)
                return sb.ToString();
            // li "li_f"+name / "li_v"+name, pane "tab_f"+name / "tab_v"+name
            List<string> keys = tabs.Select(t => Id("li_" + (form ? "f" : "v") + N(t)).Substring(3)).ToList();
            sb.Append("<ul class=\"nav nav-tabs\">\n");
            // The first tab and the first pane are both marked active, so one pane shows before
            // any click.
            for (int i = 0; i < tabs.Count; i++)
                sb.AppendFormat("<li id=\"li_{0}\" runat=\"server\"{1}><a href=\"#tab_{0}\" data-toggle=\"tab\">{2}</a></li>\n",
                    keys[i], i == 0 ? " class=\"active\"" : "", Html(tabs[i].surfaceFieldDisplay));
            sb.Append("</ul>\n<div class=\"tab-content\">\n");
            for (int i = 0; i < tabs.Count; i++)
            {
                sb.AppendFormat("<div class=\"tab-pane{0}\" id=\"tab_{1}\">\n", i == 0 ? " active" : "", keys[i]);
                foreach (oSurfaceField f in Children(tabs[i].recId))
                    Item(sb, f, form);
                sb.Append("</div>\n");
            }
            sb.Append("</div>\n");
            return sb.ToString();
        }

        /// <summary>
        /// A group's children are built into their own builder first, so their IDs are reserved
        /// before the group's own IDs.
        /// </summary>
        private void Item(StringBuilder sb, oSurfaceField f, bool form)
        {
            if (IsGroup(f))
            {
                StringBuilder c = new StringBuilder();
                foreach (oSurfaceField child in Children(f.recId))
                    Item(c, child, form);
                string n = N(f), title = Html(f.surfaceFieldDisplay);
                // In the form the group goes through Wrap, so a show/hide target group gets the
                // divs wrapper. The tog and col ids are client-side only and are not reserved
                // through Id.
                if (form)
                    sb.Append(Wrap(f, false, string.Format("<div id=\"{0}\" runat=\"server\" class=\"surface-group\"><h4><a id=\"tog{1}\" data-toggle=\"collapse\" href=\"#col{1}\">{2}</a></h4><div id=\"col{1}\" class=\"collapse in\">\n"
                        + "<asp:UpdatePanel ID=\"{3}\" runat=\"server\" UpdateMode=\"Conditional\"><ContentTemplate>\n{4}</ContentTemplate></asp:UpdatePanel></div></div>",
                        Id("divf" + n), n, title, Id("up" + n), c)));
                else
                    sb.AppendFormat("<div class=\"surface-group\"><h4>{0}</h4><asp:UpdatePanel ID=\"{1}\" runat=\"server\" UpdateMode=\"Conditional\"><ContentTemplate>\n{2}</ContentTemplate></asp:UpdatePanel></div>\n",
                        title, Id("upv" + n), c);
            }
            else if (form)
                sb.Append(FormField(f));
            else
                sb.Append(ViewField(f));
        }

        /// <summary>A form-group div (with the field's label), or no wrapper; a show/hide target's wrapper is the server div "divs"+name.</summary>
        private string Wrap(oSurfaceField f, bool formGroup, string inner, bool label = true)
        {
            // A target always gets a server div, even without form-group styling. A non-target
            // with formGroup false gets no wrapper at all.
            string open = showHideTargets.Contains(f.recId) ? "<div id=\"" + Id("divs" + N(f)) + "\" runat=\"server\"" + (formGroup ? " class=\"form-group\">" : ">")
                : formGroup ? "<div class=\"form-group\">" : "";
            string caption = formGroup && label ? "<label>" + Html(f.surfaceFieldDisplay) + "</label>" : "";
            // The closing div is added only when an opening tag was written.
            return open + caption + inner + (open.Length > 0 ? "</div>" : "") + "\n";
        }

        private string FormField(oSurfaceField f)
        {
            string n = N(f);
            int t = f.surfaceFieldTypeId;
            // postBack is used by the dropdown, the radio list and the alternate CheckBoxList. The
            // checkbox panel wires each CheckBox itself instead.
            bool source = showHideSources.Contains(f.recId);
            string postBack = source ? " AutoPostBack=\"true\" OnSelectedIndexChanged=\"ShowHideSource_Changed\"" : "";
            StringBuilder c = new StringBuilder();
            switch (t)
            {
                // Text-like types 3, 4, 5, 7 and 14 all become TextBoxes; type 7 also gets a
                // dd/MM/yyyy placeholder.
                case 3: case 4: case 5: case 7: case 14:
                    if (t == 4 && f.surfaceFieldName == parentItemField)
                        return ""; // its TextBox is added by OnInit: an ID that names a member can't be a markup control
                    c.AppendFormat("<asp:TextBox ID=\"{0}\" runat=\"server\" CssClass=\"form-control\"{1} />", P(f), t == 7 ? " placeholder=\"dd/MM/yyyy\"" : "");
                    break;
                case 6:
                    // Every dropdown starts with a "Select" item of value 0. A relational field
                    // gets no lookup items in the markup.
                    c.AppendFormat("<asp:DropDownList ID=\"{0}\" runat=\"server\"{1}>\n<asp:ListItem Value=\"0\" Text=\"Select\" />", P(f), postBack);
                    if (!IsRelational(f))
                        c.Append(ListItems(f.lookupCategory));
                    c.Append("</asp:DropDownList>").Append(Reason(n));
                    break;
                case 9:
                    // Like type 6, the radio list is followed by the hidden reason box.
                    c.AppendFormat("<asp:RadioButtonList ID=\"{0}\" runat=\"server\" RepeatDirection=\"Horizontal\"{1}>{2}</asp:RadioButtonList>", P(f), postBack, ListItems(f.lookupCategory, true));
                    c.Append(Reason(n));
                    break;
                case 8:
                    c.AppendFormat("<asp:CheckBox ID=\"{0}\" runat=\"server\" />", P(f));
                    break;
                case 20:
                    c.AppendFormat("<textarea id=\"{0}\" runat=\"server\" class=\"form-control\" rows=\"3\"></textarea>", P(f));
                    break;
                case 30:
                    // A multi-select list; a relational field gets no static items.
                    c.AppendFormat("<asp:ListBox ID=\"{0}\" runat=\"server\" SelectionMode=\"Multiple\">{1}</asp:ListBox>", P(f), IsRelational(f) ? "" : ListItems(f.lookupCategory));
                    break;
                case 25:
                    // own is reserved, but no control takes it directly. For example, field "Home"
                    // gives Home1 to Home6, with Home2dd in place of Home2 when stud is set.
                    string own = P(f);
                    for (int i = 1; i <= addressParts.Length; i++)
                        c.AppendFormat("<div class=\"surface-address-part\"><label>{0}</label>{1}</div>\n", addressParts[i - 1], i == 2 && stud
                            ? string.Format("<asp:DropDownList ID=\"{0}\" runat=\"server\" CssClass=\"form-control\" />", Id(own + "2dd"))
                            : string.Format("<asp:TextBox ID=\"{0}\" runat=\"server\" CssClass=\"form-control\" />", Id(own + i)));
                    break;
                case 26:
                    c.Append(CheckBoxes(f, n, source, postBack));
                    break;
                case 17:
                    // The image div takes name+"Div", and the upload control takes the field's own
                    // ID.
                    c.AppendFormat("<div id=\"{0}\" runat=\"server\" class=\"surface-image\" style=\"{1}\"></div><telerik:RadAsyncUpload ID=\"{2}\" runat=\"server\" />",
                        Id(n + "Div"), imageStyle, P(f));
                    break;
                case 23:
                    // Buttons and related fields get the form-group div without a caption label.
                    return Wrap(f, true, string.Format("<asp:Button ID=\"{0}\" runat=\"server\" Text={1} CssClass=\"btn\" CausesValidation=\"false\" />", P(f), Attr(f.surfaceFieldDisplay)), false);
                case 10:
                    return Wrap(f, true, RelatedField(f, n), false);
                case 12: case 13:
                    // Headings and paragraphs get no wrapper unless they are show/hide targets.
                    return Wrap(f, false, "<h4 class=\"surface-design\">" + Html(f.surfaceFieldDisplay) + "</h4>");
                case 24:
                    return Wrap(f, false, "<p class=\"surface-label\">" + Html(f.surfaceFieldDisplay) + "</p>");
                case 28:
                    c.Append(Module(f));
                    break;
                case 11:
                    return Wrap(f, false, ChildGrid(f, n));
            }
            // A type with no case, or a module that produced nothing, yields an empty string and
            // no wrapper, even for a show/hide target.
            return c.Length == 0 ? "" : Wrap(f, true, c.ToString());
        }

        /// <summary>
        /// A relationalObject of "0" counts as no relation.
        /// </summary>
        private static bool IsRelational(oSurfaceField f) => !string.IsNullOrEmpty(f.relationalObject) && f.relationalObject != "0";

        /// <summary>The reason box and its validator (types 6 and 9); code shows, enables and retargets them.</summary>
        private string Reason(string n)
        {
            // ControlToValidate uses the reserved box ID, so the validator still points at the box
            // when a suffix was added.
            string reason = Id("reason" + n);
            return string.Format("<asp:TextBox ID=\"{0}\" runat=\"server\" Visible=\"false\" CssClass=\"form-control\" /><asp:RequiredFieldValidator ID=\"{1}\" runat=\"server\" ControlToValidate=\"{0}\" Enabled=\"false\" ErrorMessage=\"Required\" Display=\"Dynamic\" CssClass=\"text-danger\" />",
                reason, Id("req" + n));
        }

        /// <summary>Type 26: a CheckBoxList (alternate view), or a Panel holding one wrapper per option whose first control is its CheckBox.</summary>
        private string CheckBoxes(oSurfaceField f, string n, bool source, string postBack)
        {
            // The alternate view keeps a single control under the field's own ID. The default
            // gives each lookup its own CheckBox.
            if (f.alternateView)
                return string.Format("<asp:CheckBoxList ID=\"{0}\" runat=\"server\"{1}>{2}</asp:CheckBoxList>", P(f), postBack, ListItems(f.lookupCategory, true));
            StringBuilder c = new StringBuilder();
            c.AppendFormat("<asp:Panel ID=\"{0}\" runat=\"server\" CssClass=\"surface-checkboxes\">\n", P(f));
            foreach (oSurfaceLookup l in Lookups(f.lookupCategory))
            {
                // For example, field "Allergy" with lookup 12 gives wrapper Allergyw12, box
                // Allergy_12 and, when the lookup wants a reason, the disabled box Allergy_12Text.
                string wrapper = Id(n + "w" + l.recId), box = Id(n + "_" + l.recId);
                c.AppendFormat("<asp:Panel ID=\"{0}\" runat=\"server\"><asp:CheckBox ID=\"{1}\" runat=\"server\" Text={2}{3} />", wrapper, box, Attr(Html(l.display)),
                    source ? " AutoPostBack=\"true\" OnCheckedChanged=\"ShowHideSource_Changed\"" : "");
                if (l.wantsReason)
                    c.AppendFormat(" <asp:TextBox ID=\"{0}\" runat=\"server\" Enabled=\"false\" />", Id(box + "Text"));
                c.Append("</asp:Panel>\n");
            }
            return c.Append("</asp:Panel>").ToString();
        }

        /// <summary>Type 10: the "srt" span with the label, plus the image div or attachment/note span the displayed field's type needs.</summary>
        private string RelatedField(oSurfaceField f, string n)
        {
            StringBuilder c = new StringBuilder();
            // its label and value (filled while the form is populated) stand in the form, not in the view
            c.AppendFormat("<span id=\"{0}\" runat=\"server\"><asp:Label ID=\"{1}\" runat=\"server\" CssClass=\"surface-view-label\" Text={2} />: <asp:Label ID=\"{3}\" runat=\"server\" />",
                Id("srt" + n), Id("lbl" + n + "Label"), Attr(Html(f.surfaceFieldDisplay)), Id("lbl" + n + "Value"));
            // relationalFields holds the recId of the displayed field, read by recId alone, from
            // any surface, active or not. A value of 0, or no row, gives the labels only.
            oSurfaceField shown = f.relationalFields > 0 ? Rows<oSurfaceField>("recId", f.relationalFields.ToString()).FirstOrDefault() : null;
            int shownType = shown == null ? 0 : shown.surfaceFieldTypeId;
            if (shownType == 17)
                c.AppendFormat("<div id=\"{0}\" runat=\"server\" class=\"surface-image\" style=\"{1}\"></div>", Id(n + "Div"), imageStyle);
            else if (shownType == 18)
                c.AppendFormat("<span id=\"{0}\" runat=\"server\"></span>", Id(n + "LabelfAttachments"));
            else if (shownType == 19)
                c.AppendFormat("<span id=\"{0}\" runat=\"server\"></span>", Id(n + "LabelfNotes"));
            return c.Append("</span>").ToString();
        }

        /// <summary>Type 28: the module row's user control (registered once), or the body map div; nothing without a module row or its .ascx.</summary>
        private string Module(oSurfaceField f)
        {
            // controlledValue holds the module's recId. Unparsable text, or no matching row, gives
            // no markup.
            int moduleId;
            oModule m = int.TryParse(f.controlledValue, out moduleId) ? Rows<oModule>("recId", moduleId.ToString()).FirstOrDefault() : null;
            if (m == null)
                return "";
            // The control ID joins the module's objectName and the field name, made an identifier
            // by Ident and then reserved by Id.
            string id = Ident(m.objectName + f.surfaceFieldName);
            // BodyMap renders as a plain server div and needs no .ascx file or Register directive.
            if (m.module == "BodyMap")
                return string.Format("<div id=\"{0}\" runat=\"server\" class=\"body-map\"></div>", Id(id));
            // The module name is used unchanged as both tag name and file name, so it must already
            // be a valid identifier.
            if (Ident(m.module) != m.module || !File.Exists(Path.Combine(moduleDir, m.module + ".ascx")))
                return "";   // an unknown module would stop the whole control from compiling
            // HashSet.Add returns false for a repeat, so a module used by several fields is
            // registered only once.
            if (registered.Add(m.module))
                register.AppendFormat("<%@ Register Src=\"~/controls/module/{0}.ascx\" TagPrefix=\"uc\" TagName=\"{0}\" %>\n", m.module);
            return string.Format("<uc:{0} ID=\"{1}\" runat=\"server\" />", m.module, Id(id));
        }

        /// <summary>Type 11: the child surface's grid (a Repeater directly in its panel) with Add, the compare panel, and the single-item view panel.</summary>
        private string ChildGrid(oSurfaceField f, string n)
        {
            // Without a single child surface, only the labelled div is rendered.
            StringBuilder c = new StringBuilder();
            c.AppendFormat("<div id=\"{0}\" runat=\"server\" class=\"surface-child\"><label>{1}</label>\n", Id("div" + n), Html(f.surfaceFieldDisplay));
            oSurface child = ChildSurface(f);
            if (child != null)
            {
                List<oSurfaceField> childFields = Rows<oSurfaceField>("surfaceId,isActive", child.recId + ",1", "sequence");
                // The panel IDs include the parent surface's recId. For example, surface 7 with
                // field "Visits" gives pnlSurfaceGrid_7_Visits and rptVisits.
                c.AppendFormat("<asp:Panel ID=\"{0}\" runat=\"server\">\n<asp:Repeater ID=\"{1}\" runat=\"server\" OnItemCommand=\"rptChildGrid_ItemCommand\">\n{2}</asp:Repeater>\n",
                    Id("pnlSurfaceGrid_" + surface.recId + "_" + n), Id("rpt" + n), Templates(ChildColumns(childFields), true));
                // CommandArgument passes the child surface's name to btnNewChild_Command.
                c.AppendFormat("<asp:Button ID=\"{0}\" runat=\"server\" Text=\"Add\" CommandArgument={1} OnCommand=\"btnNewChild_Command\" CausesValidation=\"false\" CssClass=\"btn\" />\n</asp:Panel>\n",
                    Id("btnNew" + n), Attr(f.relationalSurface));
                // The compare panel and the single-item panel both start hidden.
                c.AppendFormat("<asp:Panel ID=\"{0}\" runat=\"server\" Visible=\"false\"><asp:DropDownList ID=\"{1}\" runat=\"server\" /> <asp:DropDownList ID=\"{2}\" runat=\"server\" /></asp:Panel>\n",
                    Id("pnlSurfaceCompare_" + surface.recId + "_" + n), Id("ddlCompareA" + n), Id("ddlCompareB" + n));
                c.AppendFormat("<asp:Panel ID=\"{0}\" runat=\"server\" Visible=\"false\">\n", Id("pnlSurfaceForm_" + surface.recId + "_" + n));
                // IsFree only tests the ID; ViewLabel then reserves the label and value IDs
                // through Id.
                foreach (oSurfaceField cf in childFields.Where(cf => !layoutTypes.Contains(cf.surfaceFieldTypeId)))
                    if (IsFree("lbl" + N(cf) + "Label"))
                        c.Append(ViewLabel(cf));
                c.Append("</asp:Panel>\n");
            }
            return c.Append("</div>").ToString();
        }

        /// <summary>
        /// A relationalSurface that is empty or contains a comma gives no child surface. Otherwise
        /// the first surface with that name is used.
        /// </summary>
        private static oSurface ChildSurface(oSurfaceField f) => string.IsNullOrEmpty(f.relationalSurface) || f.relationalSurface.Contains(",") ? null
            : Rows<oSurface>("name", f.relationalSurface).FirstOrDefault();

        /// <summary>
        /// Child columns drop the layout and module types and the parent link field. Unlike the
        /// main grid, they keep images and textareas.
        /// </summary>
        private static List<oSurfaceField> ChildColumns(List<oSurfaceField> childFields) =>
            childFields.Where(cf => !nonPivotTypes.Contains(cf.surfaceFieldTypeId) && cf.surfaceFieldName != parentItemField).ToList();

        /// <summary>
        /// Related fields (type 10) render only in the form. Child grids render a read-only
        /// Repeater without View/Edit buttons.
        /// </summary>
        private string ViewField(oSurfaceField f)
        {
            string n = N(f);
            if (f.surfaceFieldTypeId == 10)
                return "";
            if (f.surfaceFieldTypeId == 11)
            {
                oSurface child = ChildSurface(f);
                string grid = child == null ? "" : string.Format("<asp:Panel ID=\"{0}\" runat=\"server\">\n<asp:Repeater ID=\"{1}\" runat=\"server\">\n{2}</asp:Repeater>\n</asp:Panel>",
                    Id("pnlSurfaceGrid_v" + surface.recId + "_" + n), Id("rptv" + n),
                    Templates(ChildColumns(Rows<oSurfaceField>("surfaceId,isActive", child.recId + ",1", "sequence")), false));
                return string.Format("<div id=\"{0}\" runat=\"server\" class=\"surface-child\"><h5>{1}</h5>{2}</div>\n", Id("divv" + n), Html(f.surfaceFieldDisplay), grid);
            }
            if (layoutTypes.Contains(f.surfaceFieldTypeId))
                return "";
            string view = ViewLabel(f);
            // An image gets its label plus a separate ViewDiv for the picture.
            if (f.surfaceFieldTypeId == 17)
                view += string.Format("<div id=\"{0}\" runat=\"server\" class=\"surface-image\" style=\"{1}\"></div>\n", Id(n + "ViewDiv"), imageStyle);
            return view;
        }

        private string ViewLabel(oSurfaceField f)
        {
            string n = N(f);
            // The parent link field keeps its label and value but is hidden with display:none.
            return string.Format("<p class=\"surface-view-field\"{0}><asp:Label ID=\"{1}\" runat=\"server\" CssClass=\"surface-view-label\" Text={2} />: <asp:Label ID=\"{3}\" runat=\"server\" /></p>\n",
                f.surfaceFieldName == parentItemField ? " style=\"display:none\"" : "", Id("lbl" + n + "Label"), Attr(Html(f.surfaceFieldDisplay)), Id("lbl" + n + "Value"));
        }

        /// <summary>
        /// The header cells follow the columns' order, as RowCells does, and their display text is
        /// HTML-encoded.
        /// </summary>
        private static string HeadCells(IEnumerable<oSurfaceField> columns) => string.Concat(columns.Select(f => "<th>" + Html(f.surfaceFieldDisplay) + "</th>"));

        /// <summary>The item cells; the values are user data, so they are HTML-encoded.</summary>
        private static string RowCells(IEnumerable<oSurfaceField> columns) =>
            string.Concat(columns.Select(f => "<td><%# System.Web.HttpUtility.HtmlEncode(System.Convert.ToString(Eval(" + CsString(f.surfaceFieldName) + "))) %></td>"));

        /// <summary>Header, item and footer templates of a child grid's Repeater (with View/Edit buttons in the form).</summary>
        private static string Templates(List<oSurfaceField> columns, bool buttons)
        {
            // Inside a Repeater template each item is its own naming container, so these fixed IDs
            // repeat per row without going through Id.
            string last = buttons ? "<td><asp:LinkButton ID=\"lnkViewChild\" runat=\"server\" Text=\"View\" CommandName=\"View\" CommandArgument='<%# Eval(\"itemID\") %>' CausesValidation=\"false\" /> "
                + "<asp:LinkButton ID=\"lnkEditChild\" runat=\"server\" Text=\"Edit\" CommandName=\"Edit\" CommandArgument='<%# Eval(\"itemID\") %>' CausesValidation=\"false\" /></td>" : "";
            // With buttons, the header gets an empty cell above the View/Edit column.
            return "<HeaderTemplate><table class=\"table surface-grid\"><thead><tr>" + HeadCells(columns) + (buttons ? "<th></th>" : "") + "</tr></thead><tbody></HeaderTemplate>\n"
                + "<ItemTemplate><tr>" + RowCells(columns) + last + "</tr></ItemTemplate>\n"
                + "<FooterTemplate></tbody></table></FooterTemplate>\n";
        }

        /// <summary>Total and Average rows when the grid shows aggregates; the row's name goes in the first column without an aggregate.</summary>
        private string GridFoot(List<oSurfaceField> columns)
        {
            string key = surface.recId.ToString();
            List<oSurfaceGridAggregate> aggregates = Rows<oSurfaceGridAggregate>("surfaceId", key);
            // Aggregates render only when the surface has aggregate rows and some grid option row
            // sets showAggregate.
            if (aggregates.Count == 0 || !Rows<oSurfaceGridOptions>("surfaceId", key).Any(o => o.showAggregate))
                return "";
            HashSet<int> aggregated = new HashSet<int>(aggregates.Select(a => a.surfaceFieldId));
            // FindIndex gives -1 when every column is aggregated.
            int labelAt = columns.FindIndex(f => !aggregated.Contains(f.recId));
            StringBuilder sb = new StringBuilder("<tfoot>");
            foreach (string[] row in new[] { new[] { "Total", "getTotalFor" }, new[] { "Average", "getAverageFor" } })
            {
                sb.Append("<tr>");
                // For example, take columns Name, Qty and Price with Qty and Price aggregated.
                // labelAt is 0, so the Total row reads: Total, getTotalFor("Qty", "0.##"),
                // getTotalFor("Price", "0.##"), then an empty extra cell.
                for (int i = 0; i < columns.Count; i++)
                    sb.Append("<td>").Append(aggregated.Contains(columns[i].recId) ? "<%# " + row[1] + "(" + CsString(columns[i].surfaceFieldName) + ", \"0.##\") %>"
                        : i == labelAt ? row[0] : "").Append("</td>");
                // The footer has one more cell than there are columns. The row name goes there
                // only when labelAt is -1.
                sb.Append("<td>").Append(labelAt < 0 ? row[0] : "").Append("</td></tr>");
            }
            return sb.Append("</tfoot>").ToString();
        }

        private string Filters()
        {
            StringBuilder sb = new StringBuilder();
            // Filter fields come from their own isFilter query, not from the active-field list,
            // and skip the nonPivot types.
            foreach (oSurfaceField f in Rows<oSurfaceField>("surfaceId,isFilter", surface.recId + ",1", "sequence").Where(f => !nonPivotTypes.Contains(f.surfaceFieldTypeId)))
                sb.AppendFormat("\n<div id=\"{0}\" runat=\"server\" class=\"surface-filter\"><label>{1}</label><asp:ListBox ID=\"{2}\" runat=\"server\" SelectionMode=\"Multiple\" /></div>",
                    Id("divFilter_" + N(f)), Html(f.surfaceFieldDisplay), Id("colFilter_" + N(f)));
            return sb.ToString();
        }

        /// <summary>
        /// Every caller passes matching comma lists, such as fields "surfaceId,isActive" with
        /// values "7,1". The rows are cast to T, so T must match the type requested.
        /// </summary>
        private static List<T> Rows<T>(string fields, string values, string orderBy = "") =>
            xData.GetTypedByCriteriaSpecific("recId", typeof(T), fields, values, orderBy, "pal_", false).Cast<T>().ToList();

        private List<oSurfaceLookup> Lookups(int categoryId)
        {
            List<oSurfaceLookup> list;
            // A category of 0 or less gets an empty list without a query. Each category is queried
            // at most once per build, however many fields use it.
            if (!lookups.TryGetValue(categoryId, out list))
                lookups[categoryId] = list = categoryId > 0 ? Rows<oSurfaceLookup>("categoryId", categoryId.ToString(), "recId") : new List<oSurfaceLookup>();
            return list;
        }

        /// <summary>One ListItem per lookup of the category: value = the lookup's recId, text = its display (rendered raw in radio/check lists).</summary>
        private string ListItems(int categoryId, bool renderedRaw = false) =>
            string.Concat(Lookups(categoryId).Select(l => "\n<asp:ListItem Value=\"" + l.recId + "\" Text=" + Attr(renderedRaw ? Html(l.display) : l.display) + " />"));

        /// <summary>The field's name as a control ID: letters, digits and "_" only.</summary>
        private static string N(oSurfaceField f) => Ident(f.surfaceFieldName);

        private static string Ident(string s)
        {
            StringBuilder sb = new StringBuilder();
            // Null counts as empty. Only ASCII letters and digits and '_' survive; anything else,
            // including accented letters, becomes '_'.
            foreach (char ch in s ?? "")
                sb.Append((ch < 128 && char.IsLetterOrDigit(ch)) || ch == '_' ? ch : '_');
            // An empty or digit-led result gets a leading '_': "2nd visit" becomes "_2nd_visit",
            // and "" becomes "_".
            if (sb.Length == 0 || char.IsDigit(sb[0]))
                sb.Insert(0, '_');
            return sb.ToString();
        }

        /// <summary>The ID reserved for the field's own control.</summary>
        private string P(oSurfaceField f) => primary[f.recId];

        /// <summary>
        /// Tests without reserving. ids ignores case, but members does not.
        /// </summary>
        private bool IsFree(string id) => !ids.Contains(id) && !members.Contains(id);

        /// <summary>Takes the ID, or a distinct one ("x2", "x3" … appended) when it is used.</summary>
        private string Id(string want)
        {
            // For example, wanting "Notes" when "Notes" and "Notesx2" are taken yields "Notesx3",
            // which is then reserved.
            string id = want;
            for (int k = 2; !IsFree(id); k++)
                id = want + "x" + k;
            ids.Add(id);
            return id;
        }

        /// <summary>
        /// Null becomes empty text, so a missing display value renders as nothing.
        /// </summary>
        private static string Html(string s) => HttpUtility.HtmlEncode(s ?? "");

        /// <summary>
        /// A quoted, attribute-encoded value for a server control's attribute; the page parser decodes it again. Callers
        /// HtmlEncode first for texts rendered without encoding (Label, CheckBox, RadioButtonList/CheckBoxList items).
        /// </summary>
        private static string Attr(string s) => "\"" + HttpUtility.HtmlAttributeEncode(s ?? "") + "\"";

        /// <summary>A C# string literal for a data-binding expression.</summary>
        private static string CsString(string s) =>
            "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace(">", "\\u003e").Replace("\r", "").Replace("\n", "") + "\"";

    }
}
