/*
 * Two WinForms controls paint themselves as slightly uneven outlined polygons. Each paint computes
 * the polygon's corners from the control's current Width and Height. The panel fills an
 * eight-point shape over a transparent, double-buffered background, and the button draws a
 * six-point shape with its text.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal sealed class InkPanel:Panel{
 public InkPanel(){DoubleBuffered=true;BackColor=Color.Transparent;}
 protected override void OnPaint(PaintEventArgs e){base.OnPaint(e);e.Graphics.SmoothingMode=SmoothingMode.AntiAlias;
  var p=new[]{new Point(4,8),new Point(Width/2,3),new Point(Width-8,6),new Point(Width-4,Height/2),new Point(Width-8,Height-7),new Point(Width/2,Height-3),new Point(7,Height-5),new Point(3,Height/2)};
  using(var b=new SolidBrush(Color.FromArgb(255,248,229)))e.Graphics.FillPolygon(b,p);using(var pen=new Pen(Color.FromArgb(62,65,48),2))e.Graphics.DrawPolygon(pen,p);}
}
/// <summary>
/// Draws everything itself without calling base.OnPaint. When disabled, the fill changes to a fixed
/// grey-beige and the text to gray. Text is centered and long text is cut with an ellipsis.
/// </summary>
internal sealed class InkButton:Button{protected override void OnPaint(PaintEventArgs e){e.Graphics.SmoothingMode=SmoothingMode.AntiAlias;
  var p=new[]{new Point(3,5),new Point(Width/2,2),new Point(Width-5,4),new Point(Width-3,Height-7),new Point(Width/2,Height-3),new Point(5,Height-4)};
  using(var b=new SolidBrush(Enabled?BackColor:Color.FromArgb(224,221,205)))e.Graphics.FillPolygon(b,p);
  using(var pen=new Pen(Color.FromArgb(65,68,48),1.7f))e.Graphics.DrawPolygon(pen,p);
  TextRenderer.DrawText(e.Graphics,Text,Font,ClientRectangle,Enabled?ForeColor:Color.Gray,TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter|TextFormatFlags.EndEllipsis);}}
