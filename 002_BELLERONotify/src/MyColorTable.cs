/*
 * Supplies fixed light gray and light blue menu colors for CustomRenderer. Any color not
 * overridden here keeps the ProfessionalColorTable default.
 */
namespace BELLERO.Notify
{
    using System.Drawing;
    using System.Windows.Forms;

    public class MyColorTable : ProfessionalColorTable
    {
        public override Color SeparatorDark => Color.FromArgb(215, 215, 215);

        /// <summary>
        /// The border and the fill of a selected item use the same blue, so the border blends into
        /// the fill.
        /// </summary>
        public override Color MenuItemBorder => Color.FromArgb(145, 201, 247);
       
        public override Color MenuItemSelected =>   Color.FromArgb(145, 201, 247); 
        
        public override Color ToolStripDropDownBackground =>  Color.FromArgb(242, 242, 242);
       
        /// <summary>
        /// All three gradient stops are equal, so the image margin is drawn as a flat color.
        /// </summary>
        public override Color ImageMarginGradientBegin =>   Color.FromArgb(240, 240, 240);
       
        public override Color ImageMarginGradientMiddle =>     Color.FromArgb(240, 240, 240);
       
        public override Color ImageMarginGradientEnd =>      Color.FromArgb(240, 240, 240);
       
    }
}
