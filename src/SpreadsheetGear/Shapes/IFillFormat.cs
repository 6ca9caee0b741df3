namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// Type, Transparency, Visible and GradientDegree each pair with a Defined flag. Only
	/// Transparency and Visible have setters.
	/// </summary>
	public interface IFillFormat
	{
		IColorFormat BackColor { get; }

		IColorFormat ForeColor { get; }

		GradientColorType GradientColorType { get; }

		/// <summary>
		/// Only for a one-color gradient: 0.0 (dark) to 1.0 (light).
		/// </summary>
		double GradientDegree { get; }

		bool GradientDegreeDefined { get; }

		IGradientStops GradientStops { get; }

		GradientStyle GradientStyle { get; }

		PresetGradientType PresetGradientType { get; }

		double Transparency { get; set; }

		bool TransparencyDefined { get; }

		FillType Type { get; }

		bool TypeDefined { get; }

		bool Visible { get; set; }

		bool VisibleDefined { get; }

		void OneColorGradient(GradientStyle gradientStyle, double degree);

		void PresetGradient(GradientStyle gradientStyle, PresetGradientType presetGradientType);

		void Solid();

		void TwoColorGradient(GradientStyle gradientStyle);
	}
}
