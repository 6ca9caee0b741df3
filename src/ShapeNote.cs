/*
 * Models a cell comment as a text body that also stores its cell position, visibility flags and
 * author. Setters notify the text body and then the host, and Visible also updates the host shape.
 * Clone and CopyFrom copy all comment state onto a new host. Render moves the position along with
 * cell moves, and WriteBinary emits a Note record.
 */
using System.Runtime.CompilerServices;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal class ShapeNote : TextBody, IComment
{
	/// <summary>
	/// Row and column of the commented cell; Render updates it and WriteBinary writes row then
	/// column.
	/// </summary>
	private CellPosition position;

	private CommentFlags flags;

	private string author;

	public string Author
	{
		get
		{
			// A null author reads as the empty string, and WriteBinary treats null and empty the
			// same way.
			if (this.author == null)
			{
				return "";
			}
			return this.author;
		}
		set
		{
			// NotifyChanged runs before the field changes, then the host is told with const_7.
			this.NotifyChanged();
			this.author = value;
			this.Host.NotifyState(ObjectChangeKind.const_7);
		}
	}

	public IShape Shape
	{
		get
		{
			// The host must actually be a DrawingTypes.ShapeImpl, or this cast throws.
			return (DrawingTypes.ShapeImpl)this.Host;
		}
	}

	public bool Visible
	{
		get
		{
			bool result = (this.flags & CommentFlags.Visible2) != 0;
			return result;
		}
		set
		{
			this.NotifyChanged();
			// Flags and host notification change only when the value differs, but the shape's
			// Visible is assigned on every call.
			if (this.Visible != value)
			{
				if (value)
				{
					this.flags |= CommentFlags.Visible2;
				}
				else
				{
					this.flags &= ~CommentFlags.Visible2;
				}
				this.Host.NotifyState(ObjectChangeKind.const_0);
			}
			IShape shape = this.Shape;
			shape.Visible = value;
		}
	}

	private bool autoSizeEnabled = true;

	[SpecialName]
	internal bool GetAutoSizeEnabled()
	{
		bool result = this.autoSizeEnabled;
		return result;
	}

	[SpecialName]
	internal void SetAutoSizeEnabled(bool value)
	{
		this.autoSizeEnabled = value;
	}

	[SpecialName]
	internal int GetRow()
	{
		int result = this.position.Column();
		return result;
	}

	[SpecialName]
	internal void SetRow(int value)
	{
		this.position.Column(value);
	}

	[SpecialName]
	internal int GetColumn()
	{
		int result = this.position.Row();
		return result;
	}

	[SpecialName]
	internal void SetColumn(int value)
	{
		this.position.Row(value);
	}

	internal ShapeNote(ITextBodyHost host)
		: base(host)
	{
	}

	internal ShapeNote(ITextBodyHost host, string text)
		: base(host, text)
	{
	}

	internal ShapeNote(ITextBodyHost host, string text, int first, int second, ParagraphFlags paragraphFlags)
		: base(host, text, paragraphFlags)
	{
		this.position = new CellPosition(first, second);
	}

	internal void Initialize(int first, int second, CommentFlags commentFlags, string authorName)
	{
		this.position = new CellPosition(first, second);
		this.flags = commentFlags;
		this.author = authorName;
		// Re-initialising also turns auto size back on.
		this.autoSizeEnabled = true;
	}

	internal void CopyFrom(ShapeNote source)
	{
		base.CopyFrom(source);
		this.author = source.author;
		this.flags = source.flags;
		this.position = source.position;
		this.autoSizeEnabled = source.autoSizeEnabled;
	}

	internal override TextBody Clone(ITextBodyHost host)
	{
		ShapeNote note = new ShapeNote(host);
		// A bare note is built on the new host and then filled by CopyFrom, which copies the text
		// body and every comment field.
		note.CopyFrom(this);
		return note;
	}

	internal override void Render(FormulaNodes.NodeVisitor visitor, Worksheet2 sheet)
	{
		// Builds a one-cell range from the position. When MoveRange reports a move, the new
		// top-left cell becomes the position.
		CellRange range = new CellRange(this.position.Row(), this.position.Column());
		if (visitor.MoveRange(sheet, ref range))
		{
			this.position = new CellPosition(range.Top(), range.FirstColumn());
		}
	}

	internal void WriteBinary(BiffRecordWriter writer, int objectId)
	{
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Note);
		writer.WriteShort(this.position.Row());
		writer.WriteShort(this.position.Column());
		writer.WriteShort((ushort)this.flags);
		writer.WriteShort(objectId);
		// With no author, the cleared buffer is written in its place, so the record layout stays
		// the same, with the same padding.
		if (this.author != null && this.author.Length != 0)
		{
			writer.textBuffer.SetText(this.author);
			writer.WriteCellRange(ref writer.textBuffer);
			writer.WritePadding(1);
		}
		else
		{
			writer.textBuffer.Clear();
			writer.WriteCellRange(ref writer.textBuffer);
			writer.WritePadding(1);
		}
		writer.FinishRecord();
	}

	internal enum CommentFlags : ushort
	{
		/// <summary>
		/// Visible2 is the bit tested and toggled by Visible; Hidden is the absence of any flag.
		/// </summary>
		Visible2 = 2,
		Hidden = 0
	}
}
