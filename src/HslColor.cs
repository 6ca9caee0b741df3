/*
 * Represents a color as hue in degrees plus saturation and lightness. It converts to RGB fractions
 * or to a SpreadsheetGear.Color, and Lighten, Shade and Brighten adjust lightness in place. ToRgb
 * and ToColorArgb repeat the same conversion: the first returns channels as fractions, and the
 * second scales each by 255 and rounds. Because this is a struct, the setters and adjusting
 * methods change only the copy they are called on.
 */
using System;

/// <summary>
/// No constructor or setter checks ranges. With saturation and lightness in 0..1, high stays at
/// most 1 and low at least 0, so every channel lands in 0..1, or 0..255 once scaled.
/// </summary>
internal struct HslColor
{
  /// <summary>
  /// Hue in degrees; the conversions multiply it by 1/360 to get a fraction of the color wheel.
  /// </summary>
  private double hue;
  private double saturation;
  private double lightness;

  /// <summary>
  /// Compares fields with ==, so a color holding NaN does not even equal itself.
  /// </summary>
  public override bool Equals(object o)
  {
    return o is HslColor && HslColor.IsEqual(this, (HslColor) o);
  }

  public override int GetHashCode()
  {
    return Hashing.Mix3(this.hue.GetHashCode(), this.lightness.GetHashCode(), this.saturation.GetHashCode());
  }

  [System.Runtime.CompilerServices.SpecialName]
  public static bool IsEqual(
    HslColor left,
    HslColor right)
  {
    return left.hue == right.hue && left.saturation == right.saturation && left.lightness == right.lightness;
  }

  [System.Runtime.CompilerServices.SpecialName]
  public static bool IsNotEqual(
    HslColor left,
    HslColor right)
  {
    return !HslColor.IsEqual(left, right);
  }

  internal HslColor(double hue, double saturation, double lightness)
  {
    this.hue = hue;
    this.saturation = saturation;
    this.lightness = lightness;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal double GetHue()
  {
    return this.hue;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal void SetHue(double value)
  {
    this.hue = value;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal double GetSaturation()
  {
    return this.saturation;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal void SetSaturation(double value)
  {
    this.saturation = value;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal double GetLightness()
  {
    return this.lightness;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal void SetLightness(double value)
  {
    this.lightness = value;
  }

  /// <summary>
  /// Gives a piecewise-linear channel value for a position on the wheel. It rises from low to high
  /// over the first sixth, stays high until one half, falls back to low by two thirds, and stays
  /// low after that. Example: low 0, high 1, position 1/12 gives 6 * 1/12 = 0.5.
  /// </summary>
  private static double HueToChannel(double low, double high, double position)
  {
    if (position < 1.0 / 6.0)
      return low + (high - low) * 6.0 * position;
    if (position < 0.5)
      return high;
    return position < 2.0 / 3.0 ? low + (high - low) * 6.0 * (2.0 / 3.0 - position) : low;
  }

  /// <summary>
  /// Zero lightness or saturation returns gray at once and skips the hue math. Otherwise high and
  /// low are the channel extremes, and red, green and blue sample HueToChannel at hue + 1/3, hue
  /// and hue - 1/3.
  /// </summary>
  internal RgbColor ToRgb()
  {
    double light = this.lightness;
    double sat = this.saturation;
    if (light == 0.0 || sat == 0.0)
      return new RgbColor(light, light, light);
    double hueFraction = this.hue * 0.002777777777777778;
    double position = hueFraction + 1.0 / 3.0;
    // Example: hue 0, saturation 1, lightness 0.5 gives high 1 and low 0. Red samples 1/3 and gets
    // 1, green samples 0 and gets 0, and blue samples 2/3 and gets 0, so the result is pure red.
    double high = light < 0.5 ? light * (1.0 + sat) : light + sat - light * sat;
    double low = 2.0 * light - high;
    // A single wrap is enough while hue is within 0 to 360 degrees, since the red position then
    // stays at most 4/3.
    if (position > 1.0)
      --position;
    double red = HslColor.HueToChannel(low, high, position);
    double green = HslColor.HueToChannel(low, high, hueFraction);
    double bluePosition = hueFraction - 1.0 / 3.0;
    if (bluePosition < 0.0)
      ++bluePosition;
    double blue = HslColor.HueToChannel(low, high, bluePosition);
    return new RgbColor(red, green, blue);
  }

  /// <summary>
  /// Same conversion as ToRgb, but each channel is scaled by 255 and rounded with Math.Round's
  /// default round-half-to-even rule. Alpha is passed through as given.
  /// </summary>
  internal SpreadsheetGear.Color ToColorArgb(int alpha)
  {
    double light = this.lightness;
    double sat = this.saturation;
    if (light == 0.0 || sat == 0.0)
    {
      // Example: lightness 0.5 gives 127.5, which rounds to the even value 128.
      int gray = (int) Math.Round(255.0 * light);
      return SpreadsheetGear.Color.FromArgb(alpha, gray, gray, gray);
    }
    double hueFraction = this.hue * 0.002777777777777778;
    double position = hueFraction + 1.0 / 3.0;
    double high = light < 0.5 ? light * (1.0 + sat) : light + sat - light * sat;
    double low = 2.0 * light - high;
    if (position > 1.0)
      --position;
    int red = (int) Math.Round(HslColor.HueToChannel(low, high, position) * byte.MaxValue);
    int green = (int) Math.Round(HslColor.HueToChannel(low, high, hueFraction) * byte.MaxValue);
    double bluePosition = hueFraction - 1.0 / 3.0;
    if (bluePosition < 0.0)
      ++bluePosition;
    int blue = (int) Math.Round(HslColor.HueToChannel(low, high, bluePosition) * byte.MaxValue);
    return SpreadsheetGear.Color.FromArgb(alpha, red, green, blue);
  }

  internal SpreadsheetGear.Color ToOpaqueColor()
  {
    return this.ToColorArgb(byte.MaxValue);
  }

  internal SpreadsheetGear.Color ToColorWithAlpha(double alpha)
  {
    // Alpha is a fraction here, e.g. 0.2 becomes 51.
    return this.ToColorArgb((int) Math.Round(alpha * byte.MaxValue));
  }

  /// <summary>
  /// A negative amount scales lightness toward 0 by (1 + amount). A non-negative amount moves it
  /// toward 1 by that fraction of the remaining distance, capped at 1. Example: lightness 0.4 with
  /// amount 0.5 gives 0.4 * 0.5 + 0.5 = 0.7, and with amount -0.25 gives 0.3.
  /// </summary>
  internal void Lighten(double amount)
  {
    if (amount < 0.0)
    {
      this.lightness *= 1.0 + amount;
    }
    else
    {
      this.lightness *= 1.0 - amount;
      this.lightness = Math.Min(this.lightness + amount, 1.0);
    }
  }

  /// <summary>
  /// The index is (int)(amount * 255), truncated. An amount outside 0..1 indexes past the 256 table
  /// entries and the lookup throws IndexOutOfRangeException.
  /// </summary>
  internal void Shade(double amount)
  {
    double factor = HslColor.shadeTable[(int) (amount * byte.MaxValue)];
    this.lightness = this.lightness * factor;
  }

  /// <summary>
  /// The factor is 2 - amount, so amount 1 leaves lightness unchanged, 0.5 multiplies it by 1.5 and
  /// 0 doubles it. The result is capped at 1.
  /// </summary>
  internal void Brighten(double amount)
  {
    double factor = 1.0 + (1.0 - amount);
    this.lightness = this.lightness * factor;
    this.lightness = Math.Min(this.lightness, 1.0);
  }

  /// <summary>
  /// Holds 256 lightness multipliers, read only by Shade at an amount scaled to 0..255.
  /// </summary>
  private static double[] shadeTable = new double[]
  {
    0.0, 0.0509803921568627, 0.0862745098039216, 0.109803921568627, 0.133333333333333, 0.149019607843137, 0.164705882352941, 0.180392156862745,
    0.196078431372549, 0.207843137254902, 0.219607843137255, 0.231372549019608, 0.23921568627451, 0.250980392156863, 0.258823529411765, 0.270588235294118,
    0.27843137254902, 0.286274509803922, 0.294117647058824, 0.301960784313725, 0.309803921568627, 0.317647058823529, 0.325490196078431, 0.333333333333333,
    0.337254901960784, 0.345098039215686, 0.352941176470588, 0.36078431372549, 0.364705882352941, 0.372549019607843, 0.376470588235294, 0.384313725490196,
    0.388235294117647, 0.396078431372549, 0.4, 0.407843137254902, 0.411764705882353, 0.415686274509804, 0.423529411764706, 0.427450980392157,
    0.431372549019608, 0.43921568627451, 0.443137254901961, 0.447058823529412, 0.450980392156863, 0.458823529411765, 0.462745098039216, 0.466666666666667,
    0.470588235294118, 0.474509803921569, 0.47843137254902, 0.486274509803922, 0.490196078431373, 0.494117647058824, 0.498039215686275, 0.501960784313725,
    0.505882352941176, 0.509803921568627, 0.513725490196078, 0.517647058823529, 0.52156862745098, 0.525490196078431, 0.529411764705882, 0.533333333333333,
    0.537254901960784, 0.541176470588235, 0.545098039215686, 0.549019607843137, 0.552941176470588, 0.556862745098039, 0.56078431372549, 0.564705882352941,
    0.568627450980392, 0.572549019607843, 0.576470588235294, 0.580392156862745, 0.580392156862745, 0.584313725490196, 0.588235294117647, 0.592156862745098,
    0.596078431372549, 0.6, 0.603921568627451, 0.607843137254902, 0.607843137254902, 0.611764705882353, 0.615686274509804, 0.619607843137255,
    0.623529411764706, 0.623529411764706, 0.627450980392157, 0.631372549019608, 0.635294117647059, 0.63921568627451, 0.63921568627451, 0.643137254901961,
    0.647058823529412, 0.650980392156863, 0.654901960784314, 0.654901960784314, 0.658823529411765, 0.662745098039216, 0.666666666666667, 0.666666666666667,
    0.670588235294118, 0.674509803921569, 0.67843137254902, 0.67843137254902, 0.682352941176471, 0.686274509803922, 0.686274509803922, 0.690196078431373,
    0.694117647058824, 0.698039215686274, 0.698039215686274, 0.701960784313725, 0.705882352941177, 0.705882352941177, 0.709803921568627, 0.713725490196078,
    0.713725490196078, 0.717647058823529, 0.72156862745098, 0.725490196078431, 0.725490196078431, 0.729411764705882, 0.733333333333333, 0.733333333333333,
    0.737254901960784, 0.741176470588235, 0.741176470588235, 0.745098039215686, 0.745098039215686, 0.749019607843137, 0.752941176470588, 0.752941176470588,
    0.756862745098039, 0.76078431372549, 0.76078431372549, 0.764705882352941, 0.768627450980392, 0.768627450980392, 0.772549019607843, 0.772549019607843,
    0.776470588235294, 0.780392156862745, 0.780392156862745, 0.784313725490196, 0.784313725490196, 0.788235294117647, 0.792156862745098, 0.792156862745098,
    0.796078431372549, 0.796078431372549, 0.8, 0.803921568627451, 0.803921568627451, 0.807843137254902, 0.807843137254902, 0.811764705882353,
    0.815686274509804, 0.815686274509804, 0.819607843137255, 0.819607843137255, 0.823529411764706, 0.823529411764706, 0.827450980392157, 0.831372549019608,
    0.831372549019608, 0.835294117647059, 0.835294117647059, 0.83921568627451, 0.83921568627451, 0.843137254901961, 0.843137254901961, 0.847058823529412,
    0.847058823529412, 0.850980392156863, 0.854901960784314, 0.854901960784314, 0.858823529411765, 0.858823529411765, 0.862745098039216, 0.862745098039216,
    0.866666666666667, 0.866666666666667, 0.870588235294118, 0.870588235294118, 0.874509803921569, 0.874509803921569, 0.87843137254902, 0.87843137254902,
    0.882352941176471, 0.886274509803922, 0.886274509803922, 0.890196078431373, 0.890196078431373, 0.894117647058824, 0.894117647058824, 0.898039215686275,
    0.898039215686275, 0.901960784313726, 0.901960784313726, 0.905882352941176, 0.905882352941176, 0.909803921568627, 0.909803921568627, 0.913725490196078,
    0.913725490196078, 0.917647058823529, 0.917647058823529, 0.92156862745098, 0.92156862745098, 0.925490196078431, 0.925490196078431, 0.929411764705882,
    0.929411764705882, 0.933333333333333, 0.933333333333333, 0.933333333333333, 0.937254901960784, 0.937254901960784, 0.941176470588235, 0.941176470588235,
    0.945098039215686, 0.945098039215686, 0.949019607843137, 0.949019607843137, 0.952941176470588, 0.952941176470588, 0.956862745098039, 0.956862745098039,
    0.96078431372549, 0.96078431372549, 0.964705882352941, 0.964705882352941, 0.964705882352941, 0.968627450980392, 0.968627450980392, 0.972549019607843,
    0.972549019607843, 0.976470588235294, 0.976470588235294, 0.980392156862745, 0.980392156862745, 0.984313725490196, 0.984313725490196, 0.984313725490196,
    0.988235294117647, 0.988235294117647, 0.992156862745098, 0.992156862745098, 0.996078431372549, 0.996078431372549, 1.0, 1.0
  };
}
