// Stand-in for the ZedGraph web control (ZedGraphWeb), which no package serves here: when
// visible it makes a MasterPane with one GraphPane, raises RenderGraph for the page to fill it,
// draws it with the ZedGraph package into a PNG and renders an <img> holding that PNG.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ZedGraph.Web
{
    public delegate void ZedGraphWebControlEventHandler(ZedGraphWeb webObject, Graphics g, MasterPane pane);

    public class ZedGraphWeb : WebControl
    {
        public event ZedGraphWebControlEventHandler RenderGraph;

        public ZedGraphWeb()
            : base(HtmlTextWriterTag.Img)
        {
            Width = 600;
            Height = 400;
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            int width = (int)Width.Value, height = (int)Height.Value;
            using (Bitmap bitmap = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (MemoryStream png = new MemoryStream())
            {
                RectangleF rect = new RectangleF(0, 0, width, height);
                MasterPane pane = new MasterPane(String.Empty, rect);
                pane.Add(new GraphPane(rect, String.Empty, String.Empty, String.Empty));
                if (RenderGraph != null)
                    RenderGraph(this, g, pane);
                pane.Draw(g);
                bitmap.Save(png, ImageFormat.Png);
                writer.AddAttribute(HtmlTextWriterAttribute.Src, "data:image/png;base64," + Convert.ToBase64String(png.ToArray()));
            }
            base.AddAttributesToRender(writer);
        }
    }
}
