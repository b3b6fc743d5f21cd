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
            set { Keep("SurfaceApp", value); }
        }

        public oSurfaceItem SurfaceAppItem
        {
            get { return (oSurfaceItem)ViewState["SurfaceAppItem"]; }
            set { Keep("SurfaceAppItem", value); }
        }

        public int SurfaceAppItemId
        {
            get { return (int)(ViewState["SurfaceAppItemId"] ?? 0); }
            set { Keep("SurfaceAppItemId", value); }
        }

        public int ParentSurfaceItemId
        {
            get { return (int)(ViewState["ParentSurfaceItemId"] ?? 0); }
            set { Keep("ParentSurfaceItemId", value); }
        }

        public int ParentSurfaceId
        {
            get { return (int)(ViewState["ParentSurfaceId"] ?? 0); }
            set { Keep("ParentSurfaceId", value); }
        }

        public bool IsClone
        {
            get { return (bool)(ViewState["IsClone"] ?? false); }
            set { Keep("IsClone", value); }
        }

        public bool IsChildSurface
        {
            get { return (bool)(ViewState["IsChildSurface"] ?? false); }
            set { Keep("IsChildSurface", value); }
        }

        public bool IsSubChildSurface
        {
            get { return (bool)(ViewState["IsSubChildSurface"] ?? false); }
            set { Keep("IsSubChildSurface", value); }
        }

        /// <summary>Rows a child grid shows (the relational value of its parent field); 0 = all.</summary>
        protected int RowLimit
        {
            get { return (int)(ViewState["RowLimit"] ?? 0); }
            set { Keep("RowLimit", value); }
        }

        /// <summary>
        /// Keeps a value in the view state, marked to be saved even when it is set before the control tracks its view
        /// state (as when a host sets it on a control it has just loaded), so it comes back on the postback.
        /// </summary>
        private void Keep(string key, object value)
        {
            ViewState[key] = value;
            ViewState.SetItemDirty(key, true);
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
