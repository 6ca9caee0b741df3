/// <summary>
/// Holds the frame formatting for one chart element: its own ChartFormat, a mode value and two flag
/// bits, plus the owning ChartAdapter and a Phase kind fixed at construction. The ChartFormat is
/// given this object as its lines source, so its fill and line queries come back through the
/// interface members here, and most answers depend on the kind. The object can copy from and
/// compare with another instance, and it reads and writes mode and flags in the same order.
/// </summary>
internal class ChartElementState : ChartFormat.IChartLinesSource
{
	private ChartAdapter owner;

	private ChartFormat format;

	private Phase kind;

	private Pair mode;

	private ChangeFlags flags;

	[System.Runtime.CompilerServices.SpecialName]
	ChartAdapter ChartFormat.IChartLinesSource.GetOwner()
	{
		return this.Owner();
	}

	[System.Runtime.CompilerServices.SpecialName]
	RenderFlags ChartFormat.IChartLinesSource.GetFlags()
	{
		return RenderFlags.Shadow | RenderFlags.Glow;
	}

	void ChartFormat.IChartLinesSource.RequestFlags(RenderFlags a_0)
	{
		// Only a request that includes the Shadow bit has an effect, and only for the Start kind,
		// where it makes the owner build its layout first.
		bool flag = (a_0 & RenderFlags.Shadow) != 0;
		if (flag)
		{
			Phase @enum = this.Kind();
			bool flag2 = @enum == Phase.Start;
			if (flag2)
			{
				this.Owner().EnsureLayout();
			}
		}
	}

	void ChartFormat.IChartLinesSource.GetFillColorState(out SpreadsheetGear.Color a_0, out Flag a_1)
	{
		a_0 = SpreadsheetGear.SystemColors.Window;
		a_1 = Flag.Set;
	}

	void ChartFormat.IChartLinesSource.GetLineColorState(out SpreadsheetGear.Color a_0, out LineDashStyle2 a_1, out Compare2 a_2)
	{
		a_0 = SpreadsheetGear.SystemColors.WindowText;
		a_1 = LineDashStyle2.Solid;
		a_2 = Compare2.Less;
	}

	void ChartFormat.IChartLinesSource.GetLinePendingState(out ColorValue a_0, out Flag a_1)
	{
		a_0 = new ColorValue(ColorValue.LineFormatType.Window);
		Phase @enum = this.Kind();
		// Idle and unknown kinds report Set, while Run, Pause and Stop report Clear. Start reports
		// Set only when the owner's layout has 2D axes, so its answer can change when the layout
		// changes.
		switch (@enum)
		{
		case Phase.Idle:
			a_1 = Flag.Set;
			break;
		case Phase.Start:
		{
			bool flag = this.Owner().GetLayout().Has2DAxes();
			if (flag)
			{
				a_1 = Flag.Set;
			}
			else
			{
				a_1 = Flag.Clear;
			}
			break;
		}
		case Phase.Run:
		case Phase.Pause:
		case Phase.Stop:
			a_1 = Flag.Clear;
			break;
		default:
			a_1 = Flag.Set;
			break;
		}
	}

	void ChartFormat.IChartLinesSource.GetLineWeightState(out ColorValue a_0, out LineDashStyle2 a_1, out float a_2)
	{
		a_0 = new ColorValue(ColorValue.LineFormatType.WindowText);
		Phase @enum = this.Kind();
		// Start, Pause and Stop get no dash, while Idle, Run and any other kind get a solid line.
		// The weight is 0.75 for every kind.
		switch (@enum)
		{
		case Phase.Idle:
		case Phase.Run:
		default:
			a_1 = LineDashStyle2.Solid;
			break;
		case Phase.Start:
		case Phase.Pause:
		case Phase.Stop:
			a_1 = LineDashStyle2.None;
			break;
		}
		a_2 = 0.75f;
	}

	void ChartFormat.IChartLinesSource.SetChangeKind(MarkerStyle2 a_0)
	{
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ChartFormat Content()
	{
		return this.format;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ChartAdapter Owner()
	{
		return this.owner;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal Phase Kind()
	{
		return this.kind;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsManual()
	{
		// The Format bit backs IsManual and the Value bit backs IsVisible, and each setter changes
		// only its own bit.
		return (this.flags & ChangeFlags.Format) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetManual(bool a_0)
	{
		bool flag = a_0;
		if (flag)
		{
			this.flags |= ChangeFlags.Format;
		}
		else
		{
			this.flags &= ~ChangeFlags.Format;
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsVisible()
	{
		return (this.flags & ChangeFlags.Value) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetVisible(bool a_0)
	{
		bool flag = a_0;
		if (flag)
		{
			this.flags |= ChangeFlags.Value;
		}
		else
		{
			this.flags &= ~ChangeFlags.Value;
		}
	}

	internal void Refresh()
	{
		this.owner.RequireWorksheet();
	}

	internal void CopyFrom(ChartElementState a_0)
	{
		// The format's content is copied into this instance's own ChartFormat, so the owner, the
		// kind and the format object itself are kept.
		this.format.CopyFrom(a_0.format);
		this.mode = a_0.mode;
		this.flags = a_0.flags;
	}

	internal void Detach()
	{
		// After this, members that use owner or format, such as Refresh, CopyFrom, IsSameAs or
		// WriteTo, throw NullReferenceException.
		this.owner = null;
		this.format = null;
	}

	internal bool IsSameAs(ChartElementState a_0)
	{
		return this.flags == a_0.flags && this.mode == a_0.mode && this.format.IsSameAs(a_0.format);
	}

	internal void Reset()
	{
		// Sets both flag bits, so IsManual and IsVisible both become true.
		this.format.ClearOverrides();
		this.mode = Pair.Off;
		this.flags = (ChangeFlags.Value | ChangeFlags.Format);
	}

	internal void UpdateLayout()
	{
		Phase @enum = this.Kind();
		// Any kind not listed leaves the format unchanged.
		switch (@enum)
		{
		case Phase.Idle:
		case Phase.Start:
		case Phase.Stop:
			this.format.ResetFill();
			this.format.ResetLine();
			break;
		case Phase.Run:
		case Phase.Pause:
			this.format.MarkAllOverridden();
			break;
		}
	}

	internal void ReadFrom(BiffRecordWriter a_0)
	{
		// mode is read before flags, which is the order WriteTo writes them in.
		this.mode = (Pair)a_0.ReadUInt16();
		this.flags = (ChangeFlags)a_0.ReadUInt16();
	}

	internal bool NeedsWrite()
	{
		// A non-zero mode or a cleared Format or Value bit forces a write. Otherwise Idle, Start
		// and Stop write only when the line or fill is not default, Run and Pause always write,
		// and other kinds never do.
		bool @bool = this.mode != 0 || !this.IsManual() || !this.IsVisible();
		bool result;
		if (@bool)
		{
			result = true;
		}
		else
		{
			Phase @enum = this.Kind();
			switch (@enum)
			{
			case Phase.Idle:
			case Phase.Start:
			case Phase.Stop:
				result = (!this.format.get_LineIsDefault() || !this.format.get_FillIsDefault());
				break;
			case Phase.Run:
			case Phase.Pause:
				result = true;
				break;
			default:
				result = false;
				break;
			}
		}
		return result;
	}

	internal void WriteTo(BiffRecordWriter a_0)
	{
		bool flag = this.NeedsWrite();
		if (flag)
		{
			// The Frame record holds mode and then flags. The format's line data follows in a
			// nested block that WriteEndOfBlock closes.
			a_0.WriteRecordHeader(BiffRecordWriter.RecordType2.Frame);
			a_0.WriteShort((int)this.mode);
			a_0.WriteShort((int)this.flags);
			a_0.FinishRecord();
			a_0.WriteWindow2();
			this.format.WriteLine(a_0);
			a_0.WriteEndOfBlock();
		}
	}

	internal ChartElementState(ChartAdapter a_0, Phase a_1)
	{
		this.owner = a_0;
		this.kind = a_1;
		this.format = new ChartFormat(this);
	}
}
