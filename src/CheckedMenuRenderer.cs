/*
 * Draws menu items in the professional tool strip style and, while each item's background is
 * rendered, stores a square check area at the left of its content. The check pass then paints a
 * button face into that square when ShapeGeometry.IsBlackWindowColor is true, so it relies on the
 * same item's background having been rendered first.
 */
using SpreadsheetGear.Drawing;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.VisualStyles;
using sg = System.Drawing;
using sgt = System.Drawing.Text;
using sw = System.Windows.Forms;
using sc = System.ComponentModel;


internal class CheckedMenuRenderer : ToolStripProfessionalRenderer {
    private sg::Rectangle checkBounds;

    internal sg::Rectangle GetCheckRectangle() {
      return checkBounds;
    }

    protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e) {
      sg::Rectangle content = e.Item.ContentRectangle;
      checkBounds.X = content.X + 1;
      checkBounds.Y = content.Y;
      // The square's side is the content height minus one, e.g. a content height of 22 gives a
      // 21-pixel square.
      checkBounds.Width = checkBounds.Height = content.Height - 1;
      base.OnRenderMenuItemBackground(e);
    }

    protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e) {
      if (ShapeGeometry.IsBlackWindowColor()) {
        ControlHelper.DrawButtonFace(e.Graphics, checkBounds);
      }
      base.OnRenderItemCheck(e);
    }
}
