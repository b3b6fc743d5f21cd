using System.Web.UI.WebControls;

/// <summary>
/// The ListBox of the site's markup (web.config maps asp:ListBox to it): Mono's ListBox.GetSelectedIndices throws on a
/// list without items, where .NET gives an empty array.
/// </summary>
public class MonoListBox : ListBox
{
    public override int[] GetSelectedIndices()
    {
        return Items.Count == 0 ? new int[0] : base.GetSelectedIndices();
    }
}
