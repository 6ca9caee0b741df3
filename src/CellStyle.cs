/*
 * Holds the text and font settings of one formatted stretch of text. A nested list type keeps the
 * ordered runs of a shape element's text. Each run stores a font name, size, color and a style
 * flag set that Bold, Italic, Underline and Strikethrough read and edit one bit at a time. A run
 * takes its settings from a SpreadsheetGear IFont, a cell format, another run, or fixed defaults.
 * The list grows, shrinks, copies and compares runs position by position, and joins their text
 * into one string.
 */
using System.Collections.Generic;
using SpreadsheetGear;

internal class CellStyle
{
	/// <summary>
	/// Ordered list of runs for one owner element; the owner is only stored and handed back through
	/// Owner.
	/// </summary>
	internal class CharacterRuns
	{
		private readonly ShapeElement owner;

		private readonly List<CellStyle> runs;

		internal CharacterRuns(ShapeElement ownerElement)
		{
			owner = ownerElement;
			runs = new List<CellStyle>();
		}

		internal CellStyle this[int index]
		{
			get
			{
				return runs[index];
			}
		}

		internal int Capacity
		{
			get
			{
				return runs.Capacity;
			}
			set
			{
				runs.Capacity = value;
			}
		}

		internal int Count
		{
			get
			{
				return runs.Count;
			}
		}

		/// <summary>
		/// A single run's display text is returned directly. Otherwise each run's display text is
		/// appended in order, so runs "ab" and "c" give "abc", and an empty list gives an empty
		/// string.
		/// </summary>
		internal string JoinedDisplayText
		{
			get
			{
				if (Count == 1)
				{
					return First.DisplayText;
				}
				CharBuffer buffer = new CharBuffer(0);
				for (int i = 0; i < Count; i++)
				{
					string text = Runs[i].DisplayText;
					buffer.Append(text);
				}
				return buffer.ToString();
			}
		}

		/// <summary>
		/// Reads index 0, so it throws when there are no runs; Last reads Count - 1 and likewise
		/// needs at least one run.
		/// </summary>
		internal CellStyle First
		{
			get
			{
				return this[0];
			}
		}

		internal bool HasMultipleRuns
		{
			get
			{
				return Count > 1;
			}
		}

		/// <summary>
		/// True as soon as one run is underlined or struck through; an empty list gives false.
		/// </summary>
		internal bool AnyDecorated
		{
			get
			{
				for (int i = 0; i < Count; i++)
				{
					if (Runs[i].HasDecoration)
					{
						return true;
					}
				}
				return false;
			}
		}

		internal List<CellStyle> Runs
		{
			get
			{
				return runs;
			}
		}

		internal CellStyle Last
		{
			get
			{
				return this[Count - 1];
			}
		}

		/// <summary>
		/// Joins the same way as JoinedDisplayText, but over the raw Text of each run.
		/// </summary>
		internal string JoinedText
		{
			get
			{
				if (Count == 1)
				{
					return First.Text;
				}
				CharBuffer buffer = new CharBuffer(0);
				for (int i = 0; i < Count; i++)
				{
					string text = Runs[i].Text;
					buffer.Append(text);
				}
				return buffer.ToString();
			}
		}

		internal ShapeElement Owner
		{
			get
			{
				return owner;
			}
		}

		/// <summary>
		/// The new run keeps default field values (null text and font name, size 0), not the
		/// ResetFormat defaults.
		/// </summary>
		internal CellStyle AddRun()
		{
			CellStyle run = new CellStyle();
			runs.Add(run);
			return run;
		}

		internal void ClearRuns()
		{
			runs.Clear();
		}

		/// <summary>
		/// Clears first so that every run is newly created, then builds one run per source run and
		/// copies both text and format into it.
		/// </summary>
		internal void CopyFrom(CharacterRuns other)
		{
			ClearRuns();
			List<CellStyle> list = other.runs;
			int num = list.Count;
			ResizeRuns(num);
			for (int i = 0; i < num; i++)
			{
				CellStyle source = list[i];
				runs[i].CopyFrom(source);
			}
		}

		/// <summary>
		/// Lists match only when their lengths are equal and each pair of runs is equal by
		/// HasSameFormatAs, which also compares text.
		/// </summary>
		internal bool HasSameRunsAs(CharacterRuns other)
		{
			if (Count != other.Count)
			{
				return false;
			}
			for (int i = 0; i < Count; i++)
			{
				if (!Runs[i].HasSameFormatAs(other.Runs[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Afterwards all count runs hold the ResetFormat defaults, including runs that were kept
		/// from before.
		/// </summary>
		internal void ResetRuns(int count)
		{
			ResizeRuns(count);
			for (int i = 0; i < count; i++)
			{
				runs[i].ResetFormat();
			}
		}

		/// <summary>
		/// Shrinking drops runs from the end. Growing sets Capacity once, then appends fresh runs.
		/// For example, 5 runs resized to 2 keep runs 0 and 1, and 2 runs resized to 4 gain two new
		/// runs.
		/// </summary>
		internal void ResizeRuns(int count)
		{
			if (count < Count)
			{
				runs.RemoveRange(count, Count - count);
				return;
			}
			if (Count < count)
			{
				Capacity = count;
			}
			while (Count < count)
			{
				AddRun();
			}
		}
	}

	private string text;

	private string fontName;

	private float fontSize;

	/// <summary>
	/// Flag set behind Bold, Italic, Strikethrough and Underline; each of those setters changes
	/// only its own bit.
	/// </summary>
	private FontStyle2 style;

	private Color fontColor;

	internal bool Bold
	{
		get
		{
			return (style & FontStyle2.Bold2) != FontStyle2.Regular;
		}
		set
		{
			if (value)
			{
				style |= FontStyle2.Bold2;
				return;
			}
			style &= ~FontStyle2.Bold2;
		}
	}

	internal Color FontColor
	{
		get
		{
			return fontColor;
		}
		set
		{
			fontColor = value;
		}
	}

	internal string DisplayText
	{
		get
		{
			return TextAndByteHelpers.NormalizeToLf(Text);
		}
	}

	internal bool HasText
	{
		get
		{
			return !string.IsNullOrEmpty(Text);
		}
	}

	internal bool HasDecoration
	{
		get
		{
			return Strikethrough || Underline;
		}
	}

	internal bool Italic
	{
		get
		{
			return (style & FontStyle2.Italic2) != FontStyle2.Regular;
		}
		set
		{
			if (value)
			{
				style |= FontStyle2.Italic2;
				return;
			}
			style &= ~FontStyle2.Italic2;
		}
	}

	internal string FontName
	{
		get
		{
			return fontName;
		}
		set
		{
			fontName = value;
		}
	}

	internal float FontSize
	{
		get
		{
			return fontSize;
		}
		set
		{
			fontSize = value;
		}
	}

	internal bool Strikethrough
	{
		get
		{
			return (style & FontStyle2.Strikethrough2) != FontStyle2.Regular;
		}
		set
		{
			if (value)
			{
				style |= FontStyle2.Strikethrough2;
				return;
			}
			style &= ~FontStyle2.Strikethrough2;
		}
	}

	internal FontStyle2 Style
	{
		get
		{
			return style;
		}
		set
		{
			style = value;
		}
	}

	internal string Text
	{
		get
		{
			return text;
		}
		set
		{
			text = value;
		}
	}

	internal bool Underline
	{
		get
		{
			return (style & FontStyle2.Underline) != FontStyle2.Regular;
		}
		set
		{
			if (value)
			{
				style |= FontStyle2.Underline;
				return;
			}
			style &= ~FontStyle2.Underline;
		}
	}

	/// <summary>
	/// Only None or Single can come out, chosen by the Underline bit.
	/// </summary>
	internal UnderlineStyle UnderlineStyle
	{
		get
		{
			if (!Underline)
			{
				return UnderlineStyle.None;
			}
			return UnderlineStyle.Single;
		}
	}

	/// <summary>
	/// Appends a line feed; when text is null the result is just "\n".
	/// </summary>
	internal void AppendLineBreak()
	{
		text += "\n";
	}

	/// <summary>
	/// Copies the text as well as the format, whereas SetAll and the From methods leave the text
	/// unchanged.
	/// </summary>
	internal void CopyFrom(CellStyle source)
	{
		text = source.text;
		SetAll(source.FontName, source.FontSize, source.Style, source.FontColor);
	}

	internal bool HasSameFormatAs(CellStyle other)
	{
		// Counts text as part of the format, so two runs with equal fonts but different text are
		// not equal.
		return fontSize == other.fontSize && style == other.style && fontColor == other.fontColor && string.Equals(fontName, other.fontName) && string.Equals(text, other.text);
	}

	/// <summary>
	/// Clears the text and restores Arial, 10 point, regular style, in the system window text
	/// color.
	/// </summary>
	internal void ResetFormat()
	{
		text = null;
		fontName = "Arial";
		fontSize = 10f;
		style = FontStyle2.Regular;
		fontColor = SystemColors.WindowText;
	}

	internal void SetAll(string name, float size, FontStyle2 fontStyle, Color color)
	{
		FontName = name;
		FontSize = size;
		Style = fontStyle;
		FontColor = color;
	}

	/// <summary>
	/// Takes the color straight from font.Color. FromFontKeepingColor takes it from
	/// ColorPalette.GetFontColor instead. Both go through FromFontWithColor, which also converts
	/// the size to float.
	/// </summary>
	internal void FromFont(IFont font)
	{
		FromFontWithColor(font, font.Color);
	}

	internal void FromFontWithColor(IFont font, Color color)
	{
		FontStyle2 fontStyle = ColorPalette.GetFontStyle(font);
		string name = font.Name;
		float size = (float)font.Size;
		SetAll(name, size, fontStyle, color);
	}

	internal void FromFontKeepingColor(IFont font)
	{
		FromFontWithColor(font, ColorPalette.GetFontColor(font));
	}

	/// <summary>
	/// The format's size is divided by 20, so a size of 240 gives 12.
	/// </summary>
	internal void FromTextSource(CellFormat format)
	{
		string name = format.GetName();
		float size = format.GetSize() / 20f;
		FontStyle2 fontStyle = ColorPalette.GetCellFontStyle(format);
		Color color = ColorPalette.GetCellFontColor(format);
		SetAll(name, size, fontStyle, color);
	}
}
