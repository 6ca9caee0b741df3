/*
 * Holds a fill made of a pattern, a main colour and a secondary colour. The single-colour
 * constructor gives a solid pattern with Colors.Empty as the secondary colour. IsSameAs and
 * GetHashCode both compare colours by their ARGB values, so fills that IsSameAs treats as equal
 * also hash alike.
 */
using SpreadsheetGear;

internal class PatternFill
{
	private Pattern pattern;

	private Color color;

	private Color secondaryColor;

	internal PatternFill(Color color)
		: this(Pattern.Solid, color, Colors.Empty)
	{
	}

	/// <summary>
	/// Every field is set through Assign, the same method callers use to overwrite an existing fill
	/// in place.
	/// </summary>
	internal PatternFill(Pattern pattern, Color color, Color secondaryColor)
	{
		Assign(pattern, color, secondaryColor);
	}

	public override int GetHashCode()
	{
		return Hashing.Mix3((int)pattern, color.ToArgb(), secondaryColor.ToArgb());
	}

	internal Color get_Color()
	{
		return color;
	}

	internal void set_Color(Color value)
	{
		color = value;
	}

	internal Pattern get_Pattern()
	{
		return pattern;
	}

	internal void set_Pattern(Pattern value)
	{
		pattern = value;
	}

	internal Color get_SecondaryColor()
	{
		return secondaryColor;
	}

	internal void set_SecondaryColor(Color value)
	{
		secondaryColor = value;
	}

	/// <summary>
	/// Colours match when their ARGB integers are equal. A null other throws NullReferenceException
	/// on the first field read.
	/// </summary>
	internal bool IsSameAs(PatternFill other)
	{
		if (pattern == other.pattern && color.ToArgb() == other.color.ToArgb())
		{
			return secondaryColor.ToArgb() == other.secondaryColor.ToArgb();
		}
		return false;
	}

	internal void Assign(Pattern pattern, Color color, Color secondaryColor)
	{
		this.pattern = pattern;
		this.color = color;
		this.secondaryColor = secondaryColor;
	}
}
