/*
 * Holds a cell fill (kind, pattern, foreground and background colour, and flag bits saying which
 * parts were explicitly set) as a pooled item that takes part in keyed-set equality. FillFactory
 * builds fills by taking an instance from the pool, configuring it and handing it through Swap,
 * whose result is what callers keep. On load, ReadFills drives ReadFill for each child element; on
 * save, WriteFills drives WriteFill. For non-solid patterns the stored foreground and background
 * are the reverse of the XML fgColor and bgColor, and ReadFill and WriteFill both apply that swap.
 * The colour setters and ChangePattern keep the pattern and the colours consistent, so that
 * automatic colours go with no pattern.
 */
using System.Collections.Generic;

internal class Fill2 : PooledItem<Fill2, Fill2.FillFactory>, IKeyedSet<Fill2>
{
	internal class FillFactory : PooledItem<Fill2, Fill2.FillFactory>.LocalPool
	{
		/// <summary>
		/// The second base argument is passed through unchanged to the pool.
		/// </summary>
		internal FillFactory(Workbook2 workbook) : base(workbook, 1)
		{
		}
		/// <summary>
		/// Produces a fill with no pattern, Patterned kind and automatic colours; its flags are
		/// left as the pooled instance already has them.
		/// </summary>
		internal Fill2 CreateDefault()
		{
			Fill2 fill = base.Take();
			fill.Reset7();
			return base.Swap(fill);
		}
		/// <summary>
		/// Stores the given pattern and colours as they are: no NormalizeColors call and no flag
		/// changes, unlike the XML path.
		/// </summary>
		internal Fill2 Create(SpreadsheetGear.Pattern pattern, ColorValue2 foreground, ColorValue2 background)
		{
			Fill2 fill = base.Take();
			fill.kind = Fill2.FillKind.Patterned;
			fill.SetPatternCore(pattern);
			fill.foreground = foreground;
			fill.background = background;
			fill.MarkDirty();
			return base.Swap(fill);
		}
		internal override Fill2 CreateValue()
		{
			return new Fill2(this, Fill2.FillFlags.None);
		}
		internal void ReadFills(ElementReader reader)
		{
			// A present count attribute only pre-sizes the pool; the number of fills actually read
			// comes from the "fill" children.
			int num;
			if (reader.TryGetIntAttribute("count", out num))
			{
				this.CheckGrowSize(num);
			}
			ReaderCallback callback = delegate
			{
				string text = reader.GetLocalName();
				if (text == "fill")
				{
					Fill2 fill = this.Take();
					fill.ReadFill(reader, false);
					fill = this.Swap(fill);
					// The swapped instance is registered in the export context, so later lookups
					// see the pooled result rather than the taken one; children other than "fill"
					// are skipped.
					reader.Context.exportContext.Items736.AddAndInit(fill);
					return;
				}
				reader.SkipElement();
			};
			reader.ReadChildren(callback);
		}
		internal void WriteFills(ElementWriter2 writer, List<Fill2> fills)
		{
			writer.WriteStartElement("fills");
			int count = fills.Count;
			// Every fill is written with the AllFlags mask and writeAll false, so the mask never
			// suppresses attributes here; only the colour-value tests inside WriteFill decide what
			// is emitted.
			writer.WriteIntAttribute("count", count);
			for (int i = 0; i < count; i++)
			{
				fills[i].WriteFill(writer, Fill2.FillFlags.AllFlags, false);
			}
			writer.CloseElement();
		}
	}
	internal enum FillKind : byte
	{
		Patterned,
		Gradient
	}
	/// <summary>
	/// The three low bits record which parts of a fill were explicitly given (AllFlags is their
	/// union, 7); Resolved (8) sits outside that mask and changes how equality reads the other
	/// bits.
	/// </summary>
	internal enum FillFlags : byte
	{
		None,
		PatternTypeSet,
		FirstColorSet = 2,
		SecondColorSet = 4,
		Resolved = 8,
		Default = 0,
		AllFlags = 7
	}
	private Fill2.FillKind kind;
	private byte pattern;
	private Fill2.FillFlags flags;
	private ColorValue2 foreground;
	private ColorValue2 background;
	/// <summary>
	/// Uses the same fields as Matches, including the effective rather than raw flags, so fills
	/// that compare equal there also hash on the same inputs.
	/// </summary>
	public override int GetHashCode()
	{
		return Hashing.Mix5((byte)this.kind, (byte)this.GetEffectiveFlags(), this.pattern, this.foreground.GetHashCode(), this.background.GetHashCode());
	}
	internal bool HasPattern()
	{
		return this.GetPatternCore() != SpreadsheetGear.Pattern.None;
	}
	internal SpreadsheetGear.Pattern GetPattern()
	{
		return this.GetPatternCore();
	}
	internal void SetPattern(SpreadsheetGear.Pattern value)
	{
		this.SetPatternCore(value);
	}
	internal ColorValue2 GetForeground()
	{
		return this.foreground;
	}
	internal void SetForeground(ColorValue2 value)
	{
		this.foreground = value;
	}
	internal ColorValue2 GetBackground()
	{
		return this.background;
	}
	internal void SetBackground(ColorValue2 value)
	{
		this.background = value;
	}
	internal static bool IsPatterned(SpreadsheetGear.Pattern value)
	{
		return value != SpreadsheetGear.Pattern.None;
	}
	/// <summary>
	/// Solid counts as patterned but not as non-solid; for example, Checker gives true here while
	/// Solid and None give false.
	/// </summary>
	internal static bool HasNonSolidPattern(SpreadsheetGear.Pattern value)
	{
		return value != SpreadsheetGear.Pattern.None && value != SpreadsheetGear.Pattern.Solid;
	}
	internal override Fill2 GetItem()
	{
		return this;
	}
	/// <summary>
	/// "automatic" and any unrecognised name both give None; every other listed name is the exact
	/// inverse of FormatPattern.
	/// </summary>
	private static SpreadsheetGear.Pattern ParsePattern(string value)
	{
		switch (value)
		{
		case "darkHorizontal":
			return SpreadsheetGear.Pattern.Horizontal;
		case "lightTrellis":
			return SpreadsheetGear.Pattern.CrissCross;
		case "darkUp":
			return SpreadsheetGear.Pattern.Up;
		case "automatic":
			return SpreadsheetGear.Pattern.None;
		case "darkDown":
			return SpreadsheetGear.Pattern.Down;
		case "lightUp":
			return SpreadsheetGear.Pattern.LightUp;
		case "mediumGray":
			return SpreadsheetGear.Pattern.Gray50;
		case "gray125":
			return SpreadsheetGear.Pattern.Gray16;
		case "lightGray":
			return SpreadsheetGear.Pattern.Gray25;
		case "lightVertical":
			return SpreadsheetGear.Pattern.LightVertical;
		case "lightGrid":
			return SpreadsheetGear.Pattern.Grid;
		case "none":
			return SpreadsheetGear.Pattern.None;
		case "darkGray":
			return SpreadsheetGear.Pattern.Gray75;
		case "darkGrid":
			return SpreadsheetGear.Pattern.Checker;
		case "solid":
			return SpreadsheetGear.Pattern.Solid;
		case "lightHorizontal":
			return SpreadsheetGear.Pattern.LightHorizontal;
		case "darkVertical":
			return SpreadsheetGear.Pattern.Vertical;
		case "lightDown":
			return SpreadsheetGear.Pattern.LightDown;
		case "darkTrellis":
			return SpreadsheetGear.Pattern.SemiGray75;
		case "gray0625":
			return SpreadsheetGear.Pattern.Gray8;
		default:
			return SpreadsheetGear.Pattern.None;
		}
	}
	/// <summary>
	/// None and any enum value not listed both format as "none", so ParsePattern(FormatPattern(p))
	/// returns p for every listed value.
	/// </summary>
	private static string FormatPattern(SpreadsheetGear.Pattern value)
	{
		switch (value)
		{
		case SpreadsheetGear.Pattern.None:
			return "none";
		case SpreadsheetGear.Pattern.Solid:
			return "solid";
		case SpreadsheetGear.Pattern.Gray50:
			return "mediumGray";
		case SpreadsheetGear.Pattern.Gray75:
			return "darkGray";
		case SpreadsheetGear.Pattern.Gray25:
			return "lightGray";
		case SpreadsheetGear.Pattern.Horizontal:
			return "darkHorizontal";
		case SpreadsheetGear.Pattern.Vertical:
			return "darkVertical";
		case SpreadsheetGear.Pattern.Down:
			return "darkDown";
		case SpreadsheetGear.Pattern.Up:
			return "darkUp";
		case SpreadsheetGear.Pattern.Checker:
			return "darkGrid";
		case SpreadsheetGear.Pattern.SemiGray75:
			return "darkTrellis";
		case SpreadsheetGear.Pattern.LightHorizontal:
			return "lightHorizontal";
		case SpreadsheetGear.Pattern.LightVertical:
			return "lightVertical";
		case SpreadsheetGear.Pattern.LightDown:
			return "lightDown";
		case SpreadsheetGear.Pattern.LightUp:
			return "lightUp";
		case SpreadsheetGear.Pattern.Grid:
			return "lightGrid";
		case SpreadsheetGear.Pattern.CrissCross:
			return "lightTrellis";
		case SpreadsheetGear.Pattern.Gray16:
			return "gray125";
		case SpreadsheetGear.Pattern.Gray8:
			return "gray0625";
		default:
			return "none";
		}
	}
	/// <summary>
	/// Does nothing when there is no pattern; otherwise, for Solid and other patterns alike, a
	/// colour is applied only if its explicit-set flag is on, with background to FillColor and
	/// foreground to PatternColor.
	/// </summary>
	internal void ApplyColors(CellFormat2.BorderSet.ApplyContext context)
	{
		SpreadsheetGear.Pattern current = this.GetPatternCore();
		if (current == SpreadsheetGear.Pattern.None)
		{
			return;
		}
		if (current != SpreadsheetGear.Pattern.Solid)
		{
			if (this.HasBackgroundFlag())
			{
				this.background.ApplyTo(context, CellFormat2.BorderEdge.FillColor);
			}
			if (this.HasForegroundFlag())
			{
				this.foreground.ApplyTo(context, CellFormat2.BorderEdge.PatternColor);
			}
			return;
		}
		if (this.HasBackgroundFlag())
		{
			this.background.ApplyTo(context, CellFormat2.BorderEdge.FillColor);
		}
		if (this.HasForegroundFlag())
		{
			this.foreground.ApplyTo(context, CellFormat2.BorderEdge.PatternColor);
		}
	}
	/// <summary>
	/// Unlike ApplyColors, this ignores the set flags and chooses the target edge by pattern.
	/// </summary>
	internal void ApplyToCells(CellFormat2 format, ref CellFormat2.ApplyState state, int index)
	{
		SpreadsheetGear.Pattern current = this.GetPatternCore();
		if (current == SpreadsheetGear.Pattern.None)
		{
			return;
		}
		if (current != SpreadsheetGear.Pattern.Solid)
		{
			this.background.ApplyToCells(format, ref state, index, CellFormat2.BorderEdge.FillColor);
			this.foreground.ApplyToCells(format, ref state, index, CellFormat2.BorderEdge.PatternColor);
			return;
		}
		// For Solid the roles reverse: foreground becomes the fill colour and background the
		// pattern colour.
		this.foreground.ApplyToCells(format, ref state, index, CellFormat2.BorderEdge.FillColor);
		this.background.ApplyToCells(format, ref state, index, CellFormat2.BorderEdge.PatternColor);
	}
	/// <summary>
	/// Clears every explicit-set bit but keeps Resolved, so a reset fill stays in the same equality
	/// mode.
	/// </summary>
	internal override void Reset()
	{
		base.Reset();
		this.flags &= Fill2.FillFlags.Resolved;
	}
	internal override void Attach(Fill2 other)
	{
		this.kind = other.kind;
		this.pattern = other.pattern;
		Workbook2 target = this.Manager();
		Workbook2 source = other.Manager();
		// Colours are translated from the source fill's workbook to this one's, so a fill copied
		// across workbooks keeps its meaning.
		this.foreground = ColorValue2.Translate(other.foreground, target, source);
		this.background = ColorValue2.Translate(other.background, target, source);
		this.flags = other.flags;
		this.MarkDirty();
	}
	/// <summary>
	/// Drops Resolved and keeps only the three explicit-set bits.
	/// </summary>
	internal Fill2.FillFlags GetMaskedFlags()
	{
		return this.flags & Fill2.FillFlags.AllFlags;
	}
	/// <summary>
	/// Equality for the keyed set: kind, pattern, both colours through ColorValue2.AreEqual, and
	/// the effective flags, which ignore the set bits when Resolved is clear.
	/// </summary>
	internal bool Matches(Fill2 other)
	{
		return this.kind == other.kind && this.pattern == other.pattern && ColorValue2.AreEqual(this.foreground, other.foreground) && ColorValue2.AreEqual(this.background, other.background) && this.GetEffectiveFlags() == other.GetEffectiveFlags();
	}
	bool IKeyedSet<Fill2>.IsEquivalentTo(Fill2 other)
	{
		return this.Matches(other);
	}
	/// <summary>
	/// With keepExisting false, None and Solid fills keep the XML colour order; with keepExisting
	/// true, every pattern uses the swapped order.
	/// </summary>
	internal void ReadFill(ElementReader reader, bool keepExisting)
	{
		// Resets kind, pattern and colours but not flags, so the set bits read below are OR-ed
		// onto whatever the instance already carries.
		this.Reset7();
		reader.ReadChildren(delegate
		{
			string text = reader.GetLocalName();
			if (text == "patternFill")
			{
				this.kind = Fill2.FillKind.Patterned;
				this.SetPatternCore(SpreadsheetGear.Pattern.None);
				reader.ReadAttributes(delegate
				{
					string name = reader.GetLocalName();
					if (name == "patternType")
					{
						this.flags |= Fill2.FillFlags.PatternTypeSet;
						this.SetPatternCore(Fill2.ParsePattern(reader.ReadString()));
						return;
					}
					reader.SkipAttribute();
				});
				ColorValue2 readForeground;
				ColorValue2 readBackground;
				// Defaults apply when a colour element is absent: automatic for no pattern,
				// indexed 64 and 65 otherwise.
				if (this.GetPatternCore() == SpreadsheetGear.Pattern.None)
				{
					readForeground = ColorValue2.Automatic;
					readBackground = ColorValue2.Automatic;
				}
				else
				{
					readForeground = ColorValue2.FromIndex(64);
					readBackground = ColorValue2.FromIndex(65);
				}
				bool hasForeground = false;
				bool hasBackground = false;
				reader.ReadChildren(delegate
				{
					string text2 = reader.GetLocalName();
					if (text2 == "fgColor")
					{
						readForeground = reader.ReadColor(false, true);
						hasForeground = true;
						return;
					}
					if (text2 == "bgColor")
					{
						readBackground = reader.ReadColor(true, true);
						hasBackground = true;
						return;
					}
					reader.SkipElement();
				});
				// Example: patternType="darkGrid", fgColor=A, bgColor=B gives foreground=B with
				// FirstColorSet and background=A with SecondColorSet; with "solid", foreground=A
				// and background=B.
				if (!keepExisting && (this.GetPatternCore() == SpreadsheetGear.Pattern.None || this.GetPatternCore() == SpreadsheetGear.Pattern.Solid))
				{
					this.foreground = readForeground;
					this.background = readBackground;
					if (hasForeground)
					{
						this.flags |= Fill2.FillFlags.FirstColorSet;
					}
					if (hasBackground)
					{
						this.flags |= Fill2.FillFlags.SecondColorSet;
					}
				}
				else
				{
					this.foreground = readBackground;
					this.background = readForeground;
					if (hasForeground)
					{
						this.flags |= Fill2.FillFlags.SecondColorSet;
					}
					if (hasBackground)
					{
						this.flags |= Fill2.FillFlags.FirstColorSet;
					}
				}
				this.NormalizeColors();
				return;
			}
			// A gradient fill is not kept: its content is skipped and the fill becomes no pattern
			// with Empty colours, and the set flags are left untouched.
			if (text == "gradientFill")
			{
				reader.SkipElement();
				this.kind = Fill2.FillKind.Patterned;
				this.SetPatternCore(SpreadsheetGear.Pattern.None);
				this.foreground = (this.background = ColorValue2.Empty);
				return;
			}
			reader.SkipElement();
		});
		this.MarkDirty();
	}
	/// <summary>
	/// In a solid fill the foreground is the visible fill colour, so it is normalised as a
	/// background colour; the background is always normalised as a background colour.
	/// </summary>
	internal void NormalizeColors()
	{
		if (this.GetPatternCore() == SpreadsheetGear.Pattern.Solid)
		{
			this.foreground.NormalizeAsBackground();
		}
		else
		{
			this.foreground.NormalizeAsForeground();
		}
		this.background.NormalizeAsBackground();
	}
	/// <summary>
	/// Only Patterned kind writes a patternFill child; a Gradient fill produces an empty fill
	/// element.
	/// </summary>
	internal void WriteFill(ElementWriter2 writer, Fill2.FillFlags mask, bool writeAll)
	{
		writer.WriteStartElement("fill");
		switch (this.kind)
		{
		case Fill2.FillKind.Patterned:
			writer.WriteStartElement("patternFill");
			if ((mask & Fill2.FillFlags.PatternTypeSet) != Fill2.FillFlags.None)
			{
				writer.WriteStringAttribute("patternType", Fill2.FormatPattern(this.GetPattern()));
			}
			// Colours are written only when there is a pattern, unless writeAll forces them out.
			if (this.GetPatternCore() != SpreadsheetGear.Pattern.None || writeAll)
			{
				// Solid without writeAll uses the direct order: fgColor from foreground, and
				// bgColor only when the background is set.
				if (!writeAll && this.GetPatternCore() == SpreadsheetGear.Pattern.Solid)
				{
					if ((mask & Fill2.FillFlags.FirstColorSet) != Fill2.FillFlags.None)
					{
						writer.WriteColorElement("fgColor", this.foreground, true, false);
					}
					if ((writeAll || this.background.GetKind() != ColorValue2.ColorKind.Unset) && (mask & Fill2.FillFlags.SecondColorSet) != Fill2.FillFlags.None)
					{
						writer.WriteColorElement("bgColor", this.background, false, true);
					}
				}
				else
				{
					// Reverse order for non-solid patterns or writeAll: fgColor comes from the
					// stored background and is skipped when it is unset or indexed 65; bgColor
					// comes from the stored foreground and is skipped when it is unset or indexed
					// 64, unless writeAll is set.
					if ((writeAll || (this.background.GetKind() != ColorValue2.ColorKind.Unset && (this.background.GetKind() != ColorValue2.ColorKind.Indexed || this.background.GetIndex() != 65))) && (mask & Fill2.FillFlags.SecondColorSet) != Fill2.FillFlags.None)
					{
						writer.WriteColorElement("fgColor", this.background, true, true);
					}
					if ((writeAll || (this.foreground.GetKind() != ColorValue2.ColorKind.Unset && (this.foreground.GetKind() != ColorValue2.ColorKind.Indexed || this.foreground.GetIndex() != 64))) && (mask & Fill2.FillFlags.FirstColorSet) != Fill2.FillFlags.None)
					{
						writer.WriteColorElement("bgColor", this.foreground, false, true);
					}
				}
			}
			writer.CloseElement();
			break;
		}
		writer.CloseElement();
	}
	/// <summary>
	/// Does not touch flags; callers that need them cleared must do so separately.
	/// </summary>
	internal void Reset7()
	{
		this.kind = Fill2.FillKind.Patterned;
		this.SetPatternCore(SpreadsheetGear.Pattern.None);
		this.foreground = (this.background = ColorValue2.Automatic);
		this.MarkDirty();
	}
	internal void AddFlags(Fill2.FillFlags value)
	{
		this.flags |= value;
	}
	/// <summary>
	/// Example: switching to Solid with automatic colours gives foreground and background both
	/// indexed 65; switching to Horizontal gives foreground 64 and background 65. Colours already
	/// explicit are kept, and None forces both back to automatic.
	/// </summary>
	internal void ChangePattern(SpreadsheetGear.Pattern value)
	{
		this.SetPattern(value);
		if (value != SpreadsheetGear.Pattern.None)
		{
			if (this.GetForeground().IsAutomatic())
			{
				this.SetForeground(ColorValue2.FromIndex(Fill2.HasNonSolidPattern(value) ? 64 : 65));
			}
			if (this.GetBackground().IsAutomatic())
			{
				this.SetBackground(ColorValue2.FromIndex(65));
				return;
			}
		}
		else
		{
			this.SetForeground(ColorValue2.Automatic);
			this.SetBackground(ColorValue2.Automatic);
		}
	}
	/// <summary>
	/// An automatic colour removes the pattern, which resets both colours; an explicit colour on an
	/// unpatterned fill first makes it Solid, so the other colour receives its indexed default
	/// before this one is stored.
	/// </summary>
	internal void SetForegroundColor(ColorValue2 color)
	{
		if (color.IsAutomatic())
		{
			if (this.GetPattern() == SpreadsheetGear.Pattern.None)
			{
				return;
			}
			this.ChangePattern(SpreadsheetGear.Pattern.None);
			return;
		}
		else
		{
			if (this.GetPattern() == SpreadsheetGear.Pattern.None)
			{
				this.ChangePattern(SpreadsheetGear.Pattern.Solid);
			}
			this.SetForeground(color);
			return;
		}
	}
	/// <summary>
	/// Mirrors SetForegroundColor for the background, so setting either colour to automatic clears
	/// both.
	/// </summary>
	internal void SetBackgroundColor(ColorValue2 color)
	{
		if (color.IsAutomatic())
		{
			if (this.GetPattern() == SpreadsheetGear.Pattern.None)
			{
				return;
			}
			this.ChangePattern(SpreadsheetGear.Pattern.None);
			return;
		}
		else
		{
			if (this.GetPattern() == SpreadsheetGear.Pattern.None)
			{
				this.ChangePattern(SpreadsheetGear.Pattern.Solid);
			}
			this.SetBackground(color);
			return;
		}
	}
	internal Fill2(Fill2.FillFactory factory, Fill2.FillFlags initialFlags) : base(factory)
	{
		this.flags = initialFlags;
	}
	private SpreadsheetGear.Pattern GetPatternCore()
	{
		return (SpreadsheetGear.Pattern)this.pattern;
	}
	private void SetPatternCore(SpreadsheetGear.Pattern value)
	{
		this.pattern = (byte)value;
	}
	internal Fill2.FillFlags GetFlags()
	{
		return this.flags;
	}
	internal bool HasPatternFlag()
	{
		return (this.flags & Fill2.FillFlags.PatternTypeSet) != Fill2.FillFlags.None;
	}
	internal void SetPatternFlag(bool value)
	{
		if (value)
		{
			this.flags |= Fill2.FillFlags.PatternTypeSet;
			return;
		}
		this.flags &= ~Fill2.FillFlags.PatternTypeSet;
	}
	internal bool HasForegroundFlag()
	{
		return (this.flags & Fill2.FillFlags.FirstColorSet) != Fill2.FillFlags.None;
	}
	internal void SetForegroundFlag(bool value)
	{
		if (value)
		{
			this.flags |= Fill2.FillFlags.FirstColorSet;
			return;
		}
		this.flags &= ~Fill2.FillFlags.FirstColorSet;
	}
	internal bool HasBackgroundFlag()
	{
		return (this.flags & Fill2.FillFlags.SecondColorSet) != Fill2.FillFlags.None;
	}
	internal void SetBackgroundFlag(bool value)
	{
		if (value)
		{
			this.flags |= Fill2.FillFlags.SecondColorSet;
			return;
		}
		this.flags &= ~Fill2.FillFlags.SecondColorSet;
	}
	/// <summary>
	/// A null fill counts as having no set bits, and Resolved is ignored, so a null fill matches
	/// any fill whose three set bits are all clear.
	/// </summary>
	internal static bool HaveSameFlags(Fill2 first, Fill2 second)
	{
		byte firstFlags = (first != null) ? ((byte)first.GetMaskedFlags()) : (byte)0;
		byte secondFlags = (second != null) ? ((byte)second.GetMaskedFlags()) : (byte)0;
		return firstFlags == secondFlags;
	}
	/// <summary>
	/// Example: flags 3 without Resolved gives 0, so such fills compare equal whatever was
	/// explicitly set; flags 11 (Resolved, PatternTypeSet and FirstColorSet) is returned whole.
	/// </summary>
	internal Fill2.FillFlags GetEffectiveFlags()
	{
		if ((this.flags & Fill2.FillFlags.Resolved) != Fill2.FillFlags.None)
		{
			return this.flags;
		}
		return this.flags & ~Fill2.FillFlags.AllFlags;
	}
}
