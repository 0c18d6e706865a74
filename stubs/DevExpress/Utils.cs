// Stand-in for DevExpress WinForms controls: the Utils and XtraEditors members the client calls, on plain WinForms.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum FormatType { None, DateTime }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseBorderColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseFont { get; set; }
    }

    public class AppearanceObject
    {
        public Color BackColor { get; set; }
        public Color BorderColor { get; set; }
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
    }

    public class ToolTipController : Component
    {
        public ToolTipController(IContainer container) { container?.Add(this); }
    }
}

namespace DevExpress.Utils.Drawing
{
    /// <summary>What a painter draws: here, the background of one header cell.</summary>
    public class ObjectInfoArgs
    {
        internal System.Action Paint;
    }

    public class ObjectPainter
    {
        /// <summary>
        /// This stub paints only the header cell's background, with no caption, unlike DevExpress,
        /// which draws the whole default header.
        /// </summary>
        public void DrawObject(ObjectInfoArgs e) { e.Paint(); }
    }
}

namespace DevExpress.XtraEditors
{
    public class SimpleButton : Button { }

    public class XtraUserControl : UserControl
    {
        public Utils.AppearanceObject Appearance { get; } = new Utils.AppearanceObject();
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder }
    public enum PictureSizeMode { Clip }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RepositoryItemProgressBar : RepositoryItem { }

    public class RepositoryItemPictureEdit : RepositoryItem
    {
        public Controls.BorderStyles BorderStyle { get; set; }
        public Controls.PictureSizeMode SizeMode { get; set; }
    }
}
