using System.Web.UI;

namespace framework_business
{
    /// <summary>
    /// Base of a surface control: the surface, the open item and its place among parent and child
    /// surfaces, kept in ViewState across postbacks.
    /// </summary>
    public abstract class ISurfaceBase : UserControl
    {
        public oSurface SurfaceApp
        {
            get { return (oSurface)ViewState["SurfaceApp"]; }
            set { ViewState["SurfaceApp"] = value; }
        }

        public oSurfaceItem SurfaceAppItem
        {
            get { return (oSurfaceItem)ViewState["SurfaceAppItem"]; }
            set { ViewState["SurfaceAppItem"] = value; }
        }

        public int SurfaceAppItemId
        {
            get { return (int)(ViewState["SurfaceAppItemId"] ?? 0); }
            set { ViewState["SurfaceAppItemId"] = value; }
        }

        public int ParentSurfaceItemId
        {
            get { return (int)(ViewState["ParentSurfaceItemId"] ?? 0); }
            set { ViewState["ParentSurfaceItemId"] = value; }
        }

        public int ParentSurfaceId
        {
            get { return (int)(ViewState["ParentSurfaceId"] ?? 0); }
            set { ViewState["ParentSurfaceId"] = value; }
        }

        public bool IsClone
        {
            get { return (bool)(ViewState["IsClone"] ?? false); }
            set { ViewState["IsClone"] = value; }
        }

        public bool IsChildSurface
        {
            get { return (bool)(ViewState["IsChildSurface"] ?? false); }
            set { ViewState["IsChildSurface"] = value; }
        }

        public bool IsSubChildSurface
        {
            get { return (bool)(ViewState["IsSubChildSurface"] ?? false); }
            set { ViewState["IsSubChildSurface"] = value; }
        }

        /// <summary>Rows a child grid shows (the relational value of its parent field); 0 = all.</summary>
        protected int RowLimit
        {
            get { return (int)(ViewState["RowLimit"] ?? 0); }
            set { ViewState["RowLimit"] = value; }
        }

        public abstract void ReloadControl(oSurfaceItem item, bool isView, bool isNew, bool isPersisting = false);
    }

    /// <summary>A module control that a surface field hosts.</summary>
    public interface ISurfaceControlBase
    {
        void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false);
        void SaveControlData(ref oSurfaceFieldData _surfaceFieldData);
    }
}
