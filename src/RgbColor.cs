/*
 * Holds a color as red, green and blue fractions. They are built from a SpreadsheetGear.Color or a
 * packed ARGB integer by dividing each 8-bit channel by 255, and turned back into a Color by
 * multiplying by 255 and rounding. ToHsl derives the hue, saturation and lightness that HslColor
 * converts back into RGB.
 */
using System;

internal struct RgbColor
{
  private double red;
  private double green;
  private double blue;

  public override bool Equals(object o)
  {
    return o is RgbColor && RgbColor.IsEqual(this, (RgbColor) o);
  }

  public override int GetHashCode()
  {
    return Hashing.Mix3(this.red.GetHashCode(), this.green.GetHashCode(), this.blue.GetHashCode());
  }

  [System.Runtime.CompilerServices.SpecialName]
  public static bool IsEqual(
    RgbColor left,
    RgbColor right)
  {
    return left.red == right.red && left.green == right.green && left.blue == right.blue;
  }

  [System.Runtime.CompilerServices.SpecialName]
  public static bool IsNotEqual(
    RgbColor left,
    RgbColor right)
  {
    return !RgbColor.IsEqual(left, right);
  }

  internal RgbColor(SpreadsheetGear.Color color)
  {
    // Alpha is dropped; only the three channels are kept.
    this.red = color.R * 0.00392156862745098;
    this.green = color.G * 0.00392156862745098;
    this.blue = color.B * 0.00392156862745098;
  }

  internal RgbColor(double red, double green, double blue)
  {
    this.red = red;
    this.green = green;
    this.blue = blue;
  }

  internal void ClampChannels()
  {
    MathHelper.Overflow(ref this.red);
    MathHelper.Overflow(ref this.green);
    MathHelper.Overflow(ref this.blue);
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal double GetRed()
  {
    return this.red;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal void SetRed(double value)
  {
    this.red = value;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal double GetGreen()
  {
    return this.green;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal void SetGreen(double value)
  {
    this.green = value;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal double GetBlue()
  {
    return this.blue;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal void SetBlue(double value)
  {
    this.blue = value;
  }

  internal void SetFromArgb(int argb)
  {
    // Bits 16-23, 8-15 and 0-7 hold red, green and blue; the top byte is ignored.
    this.red = (argb >> 16 & byte.MaxValue) * 0.00392156862745098;
    this.green = (argb >> 8 & byte.MaxValue) * 0.00392156862745098;
    this.blue = (argb & byte.MaxValue) * 0.00392156862745098;
  }

  internal SpreadsheetGear.Color ToColorArgb(int alpha)
  {
    return SpreadsheetGear.Color.FromArgb(alpha, (int) Math.Round(this.red * byte.MaxValue), (int) Math.Round(this.green * byte.MaxValue), (int) Math.Round(this.blue * byte.MaxValue));
  }

  internal SpreadsheetGear.Color ToOpaqueColor()
  {
    return this.ToColorArgb(byte.MaxValue);
  }

  internal SpreadsheetGear.Color ToColorWithAlpha(double alpha)
  {
    return this.ToColorArgb((int) Math.Round(alpha * byte.MaxValue));
  }

  /// <summary>
  /// Lightness is the mean of the largest and smallest channel. Hue takes the sector of the largest
  /// channel, with red winning ties and then green. Equal channels leave hue and saturation at 0.
  /// </summary>
  internal HslColor ToHsl()
  {
    double min = this.GetRed();
    double max = min;
    // min and max start equal, so a channel can beat at most one of them and the else-if misses
    // nothing.
    if (this.GetGreen() < min)
      min = this.GetGreen();
    else if (this.GetGreen() > max)
      max = this.GetGreen();
    if (this.GetBlue() < min)
      min = this.GetBlue();
    else if (this.GetBlue() > max)
      max = this.GetBlue();
    double delta = max - min;
    double lightness = (max + min) * 0.5;
    double saturation = 0.0;
    double hue = 0.0;
    if (delta != 0.0)
    {
      double scale = 60.0 / delta;
      saturation = lightness <= 0.5 ? delta / (max + min) : delta / (2.0 - max - min);
      // Example: (0.2, 0.8, 0.5) has max 0.8 (green), min 0.2, delta 0.6 and scale 100, so hue =
      // 120 + 0.3 * 100 = 150, lightness 0.5 and saturation 0.6.
      hue = this.GetRed() != max ? (this.GetGreen() != max ? 240.0 + (this.GetRed() - this.GetGreen()) * scale : 120.0 + (this.GetBlue() - this.GetRed()) * scale) : (this.GetGreen() - this.GetBlue()) * scale;
      // Only the red-max branch can go negative, when blue exceeds green.
      if (hue < 0.0)
        hue += 360.0;
    }
    return new HslColor(hue, saturation, lightness);
  }
}
