/*
 * Builds and holds the GDI+ font for a cell format at the renderer's current scale, together with
 * its line height in scaled twips. The scale it was built for is stored through SetValue so that
 * GdiRenderer can spot a stale cache entry. CreateFont falls back to other families when the
 * requested font cannot be created.
 */
using System;
using SpreadsheetGear.Shapes;
using System.Drawing;

internal sealed class CachedFont : FontHolderBase
{
  private readonly System.Drawing.Font font;
  private readonly int height;

  internal CachedFont(GdiRenderer renderer, CellFormat format)
  {
    this.SetValue(renderer.ScaleFactor());
    // The mask 11 keeps only the bits FontStyle reads as Bold, Italic and Strikeout, so Underline
    // never reaches the GDI+ font.
    FontStyle fontStyle = (FontStyle) ((int) format.GetFlags() & 11);
    float size = (float) (format.GetSize() * this.GetValue());
    this.font = CreateFont(format.GetName(), size, fontStyle, format.GetCharset());
    // GetHeight at 1440 dpi gives line spacing in twips; e.g. 276 twips at a PercentScale of 1.5
    // ceils to 414.
    this.height = (int) Math.Ceiling((double) this.font.GetHeight(1440f) * (double) renderer.PercentScale());
  }

  internal System.Drawing.Font GetFont() => this.font;

  internal int GetHeight() => this.height;

  internal override void Dispose() => this.font.Dispose();

  internal static System.Drawing.Font CreateFont(
    string familyName,
    float size,
    FontStyle style,
    byte charSet)
  {
    System.Drawing.Font font = null;
    // Exceptions are swallowed per attempt and the loop stops at the first font made; attempt 4
    // has no case, so four failures return null.
    for (int attempt = 0; font == null && attempt <= 4; ++attempt)
    {
      try
      {
        switch (attempt)
        {
          case 0:
            font = new System.Drawing.Font(familyName, size, style, GraphicsUnit.Point, charSet);
            break;
          case 1:
            string upperName = familyName.ToUpper();
            // Only these four families get this retry, with Italic replacing the requested style.
            if (upperName == "BERLIN SANS FB DEMI" || upperName == "BRUSH SCRIPT MT" || upperName == "PALACE SCRIPT MT" || upperName == "MONOTYPE CORSIVA")
              font = new System.Drawing.Font(familyName, size, FontStyle.Italic, GraphicsUnit.Point, charSet);
            break;
          case 2:
            font = new System.Drawing.Font("Arial", size, style, GraphicsUnit.Point, charSet);
            break;
          case 3:
            font = new System.Drawing.Font(FontFamily.GenericSerif, size, style, GraphicsUnit.Point, charSet);
            break;
        }
      }
      catch (Exception)
      {
      }
    }
    return font;
  }
}
