// Stand-in for Telerik.Web.UI's RadAsyncUpload (a commercial suite no package registry serves).
// A plain <input type="file"> whose posted files are exposed as UploadedFiles.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI.Upload;

namespace Telerik.Web.UI.Upload
{
    public class UploadedFileCollection : Collection<UploadedFile> { }
}

namespace Telerik.Web.UI
{
    public class UploadedFile
    {
        private readonly HttpPostedFile file;
        public UploadedFile(HttpPostedFile file) { this.file = file; }

        // The name without any client-side folder (old browsers post the full path).
        public string FileName
        {
            get
            {
                string n = file.FileName ?? "";
                int i = n.LastIndexOfAny(new[] { '\\', '/' });
                return i >= 0 ? n.Substring(i + 1) : n;
            }
        }
        public int ContentLength { get { return file.ContentLength; } }
        public Stream InputStream { get { return file.InputStream; } }
        public string GetExtension() { return Path.GetExtension(FileName); }
        public void SaveAs(string path) { file.SaveAs(path); }
    }

    public class RadAsyncUpload : WebControl
    {
        private UploadedFileCollection files;

        // Files posted under this control's name (UniqueID, or UniqueID followed by a separator).
        public UploadedFileCollection UploadedFiles
        {
            get
            {
                if (files != null) return files;
                files = new UploadedFileCollection();
                HttpContext ctx = Context ?? HttpContext.Current;
                if (ctx == null) return files;
                HttpFileCollection posted = ctx.Request.Files;
                for (int i = 0; i < posted.Count; i++)
                {
                    string key = posted.GetKey(i) ?? "";
                    bool mine = key == UniqueID || (key.StartsWith(UniqueID, StringComparison.Ordinal)
                        && !char.IsLetterOrDigit(key[UniqueID.Length]));
                    HttpPostedFile f = posted.Get(i);
                    if (mine && f != null && !string.IsNullOrEmpty(f.FileName)) files.Add(new UploadedFile(f));
                }
                return files;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null && Page.Form != null) Page.Form.Enctype = "multipart/form-data";
        }

        /// <summary>
        /// Writes a plain file input that is posted with the form. The real RadAsyncUpload sends
        /// each chosen file by script to a temporary folder before the postback.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"file\" name=\"" + HttpUtility.HtmlAttributeEncode(UniqueID)
                + "\" id=\"" + HttpUtility.HtmlAttributeEncode(ClientID) + "\" />");
        }
    }
}
