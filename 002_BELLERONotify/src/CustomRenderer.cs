/*
 * Draws tool strip menus with a professional renderer that takes its colors from MyColorTable. It
 * replaces the default submenu arrow and check mark with thin black antialiased lines. Each
 * override shrinks the rectangle it is given and draws a polyline inside it.
 */
namespace BELLERO.Notify
{
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    //
    // Summary:
    //     Handles the rendering of items on a System.Windows.Forms.ToolStrip.
    //
    class CustomRenderer : ToolStripProfessionalRenderer
    {
           /// <summary>
           /// Passing MyColorTable to the base constructor makes the inherited drawing use its
           /// colors.
           /// </summary>
           public CustomRenderer() : base(new MyColorTable())
        {
        }
        /// <summary>Raises the <see cref="E:System.Windows.Forms.ToolStripRenderer.RenderArrow">RenderArrow</see> event.</summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.ToolStripArrowRenderEventArgs">ToolStripArrowRenderEventArgs</see> that contains the event data.</param>
        protected override void OnRenderArrow(
            ToolStripArrowRenderEventArgs e)
        {
            // Antialiasing smooths the diagonal strokes drawn below.
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            var rectangle = new Rectangle(e.ArrowRectangle.Location, e.ArrowRectangle.Size);
            // Negative values shrink the box by 3 px on each side horizontally and 7 px
            // vertically, so a 10x20 slot becomes 4x6.
            rectangle.Inflate(-3, -7);

            // The three points form a right-pointing chevron: top-left, the middle of the right
            // edge, then bottom-left.
            e.Graphics.DrawLines(
                Pens.Black,
                new[]
                {
                    new Point(rectangle.Left, rectangle.Top),
                    new Point(rectangle.Right, rectangle.Top + (rectangle.Height / 2)),
                    new Point(rectangle.Left, rectangle.Top + rectangle.Height)
                });
        }
        //
        // Summary:
        //     Raises the System.Windows.Forms.ToolStripRenderer.RenderItemCheck event.
        //
        // Parameters:
        //   e:
        //     A System.Windows.Forms.ToolStripItemImageRenderEventArgs that contains the event
        //     data.
        protected override void OnRenderItemCheck(
            ToolStripItemImageRenderEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            var rectangle = new Rectangle(e.ImageRectangle.Location, e.ImageRectangle.Size);
            // A 16x16 image area shrinks to 8x4, so the check sits well inside the margin.
            rectangle.Inflate(-4, -6);

            // The check mark starts at the left edge at mid-height, dips to the bottom a third of
            // the way across, then rises to the top-right corner.
            e.Graphics.DrawLines(
                Pens.Black,
                new[]
                {
                    new Point(rectangle.Left, rectangle.Bottom - (rectangle.Height / 2)),
                    new Point(rectangle.Left + (rectangle.Width / 3), rectangle.Bottom),
                    new Point(rectangle.Right, rectangle.Top)
                });
        }
    }
}
