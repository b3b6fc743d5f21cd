/*
 * Helpers for Web Forms controls: the selected entries of a list, and adding or removing one class
 * in a control's space-separated CssClass.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

namespace framework_library
{
    public static class Extensions
    {
        public static IEnumerable<ListItem> GetSelectedItems(ListItemCollection items)
        {
            return items.Cast<ListItem>().Where(i => i.Selected);
        }

        public static void AddCssClass(this WebControl control, string cssClass)
        {
            // Splitting on spaces means a class is found only as a whole word. Adding "b" to "a"
            // gives "a b", and to an empty CssClass gives "b".
            if (!control.CssClass.Split(' ').Contains(cssClass))
                control.CssClass = (control.CssClass + " " + cssClass).Trim();
        }

        public static void RemoveCssClass(this WebControl control, string cssClass)
        {
            // Also drops the empty pieces left by double spaces, so removing "b" from "a  b c"
            // gives "a c".
            control.CssClass = string.Join(" ", control.CssClass.Split(' ').Where(c => c != "" && c != cssClass));
        }
    }
}
