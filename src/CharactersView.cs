/*
 * Presents one set of text-frame settings (auto size, auto margins, margins, alignment,
 * orientation, text locking and character ranges) over every shape in an item collection. Each
 * public accessor first calls EnsureValid, which refreshes the collection, and then Validate.
 * Getters read only the first shape or text body. Setters push the value to every item and then
 * raise a change notification. Each *Defined property reports whether all items agree on that
 * setting. Character access works only when the collection holds exactly one item.
 */
using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal class CharactersView : ITextFrame
{
	/// <summary>
	/// Kept as a reference, so the view always reflects the collection's current members; GetShapes
	/// also casts this same object to IWorksheetShapes.
	/// </summary>
	private IItemCollection items;

	public bool AutoMargins
	{
		get
		{
			this.EnsureValid();
			this.Validate();
			// Reads flag mask 8 of Id00BF from the first shape, passing 16 as the second mask;
			// AutoMarginsDefined checks the same id and masks.
			return this.GetShapes()[0].Properties.GetBoolean(PropertyBag.LinePropertyId.Id00BF, 8u, 16u);
		}
		set
		{
			this.EnsureValid();
			this.Validate();
			// Bit 8 of Id00BF is set on every shape. Each shape is then notified with Text.
			ShapeHelpers.ApplyFillSetting(this.GetShapes(), PropertyBag.LinePropertyId.Id00BF, 8u, value, MarkerStyle2.Text);
		}
	}

	public bool AutoMarginsDefined
	{
		get
		{
			this.EnsureValid();
			this.Validate();
			return ShapeHelpers.AllSameFlag(this.GetShapes(), PropertyBag.LinePropertyId.Id00BF, 8u, 16u);
		}
	}

	public bool AutoSize
	{
		get
		{
			this.EnsureValid();
			this.Validate();
			// AutoSizeDefined checks mask 2 of Id00BF, so the getter's GetAutoSize and that check
			// must stay on the same flag.
			return this.GetShapes()[0].Properties.GetAutoSize();
		}
		set
		{
			this.EnsureValid();
			this.Validate();
			IWorksheetShapes @interface = this.GetShapes();
			// Each shape is set and notified on its own, unlike the text-body setters below, which
			// notify the collection once after the loop.
			for (int i = 0; i < @interface.Count; i++)
			{
				DrawingTypes.ShapeImpl shapeImpl = @interface[i];
				shapeImpl.Properties.SetAutoSize(value);
				shapeImpl.NotifyFormatChanged(MarkerStyle2.Text);
			}
		}
	}

	public bool AutoSizeDefined
	{
		get
		{
			this.EnsureValid();
			this.Validate();
			return ShapeHelpers.AllSameFlag(this.GetShapes(), PropertyBag.LinePropertyId.Id00BF, 2u, 16u);
		}
	}

	internal void EnsureValid()
	{
		// For a ShapeRange this Refresh calls BeginAccess on its worksheet, which is why every
		// accessor calls it before touching shapes.
		this.items.Refresh();
	}

	private double GetMargin(PropertyBag.LinePropertyId id)
	{
		this.Validate();
		// Reads the first shape only. EmuToPoints and PointsToEmu convert between the stored value and
		// the double seen here, so getter and setter must use the matching pair.
		double result = PropertyBag.EmuToPoints(this.GetShapes()[0].Properties.Get(id).GetUInt());
		return result;
	}

	private void SetMargin(PropertyBag.LinePropertyId id, double value)
	{
		this.Validate();
		// Every shape gets the converted value through ApplyRemoval, together with the
		// MarkerStyle2.Text change kind.
		ShapeHelpers.ApplyRemoval(this.GetShapes(), id, PropertyBag.PointsToEmu(value), MarkerStyle2.Text);
	}

	private bool IsMarginDefined(PropertyBag.LinePropertyId id)
	{
		this.Validate();
		// Uses the same agreement helper as OrientationDefined, keyed on the margin's own id.
		bool result = ShapeHelpers.AllSameStyle(this.GetShapes(), id);
		return result;
	}

	public double MarginTop
	{
		get
		{
			this.EnsureValid();
			// Each side is tied to one id: top Id0082, left Id0081, bottom Id0084, right Id0083. A
			// side's getter, setter and Defined must all use the same id.
			double result = this.GetMargin(PropertyBag.LinePropertyId.Id0082);
			return result;
		}
		set
		{
			this.EnsureValid();
			this.SetMargin(PropertyBag.LinePropertyId.Id0082, value);
		}
	}

	public bool MarginTopDefined
	{
		get
		{
			this.EnsureValid();
			bool result = this.IsMarginDefined(PropertyBag.LinePropertyId.Id0082);
			return result;
		}
	}

	public double MarginLeft
	{
		get
		{
			this.EnsureValid();
			double result = this.GetMargin(PropertyBag.LinePropertyId.Id0081);
			return result;
		}
		set
		{
			this.EnsureValid();
			this.SetMargin(PropertyBag.LinePropertyId.Id0081, value);
		}
	}

	public bool MarginLeftDefined
	{
		get
		{
			this.EnsureValid();
			bool result = this.IsMarginDefined(PropertyBag.LinePropertyId.Id0081);
			return result;
		}
	}

	public double MarginBottom
	{
		get
		{
			this.EnsureValid();
			double result = this.GetMargin(PropertyBag.LinePropertyId.Id0084);
			return result;
		}
		set
		{
			this.EnsureValid();
			this.SetMargin(PropertyBag.LinePropertyId.Id0084, value);
		}
	}

	public bool MarginBottomDefined
	{
		get
		{
			this.EnsureValid();
			bool result = this.IsMarginDefined(PropertyBag.LinePropertyId.Id0084);
			return result;
		}
	}

	public double MarginRight
	{
		get
		{
			this.EnsureValid();
			double result = this.GetMargin(PropertyBag.LinePropertyId.Id0083);
			return result;
		}
		set
		{
			this.EnsureValid();
			this.SetMargin(PropertyBag.LinePropertyId.Id0083, value);
		}
	}

	public bool MarginRightDefined
	{
		get
		{
			this.EnsureValid();
			bool result = this.IsMarginDefined(PropertyBag.LinePropertyId.Id0083);
			return result;
		}
	}

	public HAlign HorizontalAlignment
	{
		get
		{
			this.EnsureValid();
			this.Validate();
			TextBody textBody = this.GetEntry(0);
			HAlign result = textBody.HorizontalAlignment;
			return result;
		}
		set
		{
			this.EnsureValid();
			this.Validate();
			// Sets every text body first and sends one NotifyState(const_2) at the end;
			// Orientation and VerticalAlignment use the same kind.
			for (int i = 0; i < this.items.Count; i++)
			{
				TextBody textBody = this.GetEntry(i);
				textBody.HorizontalAlignment = value;
			}
			this.items.NotifyState(ObjectChangeKind.const_2);
		}
	}

	internal TextBody GetEntry(int index)
	{
		// No bounds check here, so callers pass an index below items.Count, and getters assume at
		// least one item.
		TextBody result = this.items.GetShape(index);
		return result;
	}

	public bool HorizontalAlignmentDefined
	{
		get
		{
			this.EnsureValid();
			this.Validate();
			TextBody textBody = this.GetEntry(0);
			HAlign hAlign = textBody.HorizontalAlignment;
			// Starts at 1 and compares with entry 0, so one item gives true and the loop stops at
			// the first mismatch.
			for (int i = 1; i < this.items.Count; i++)
			{
				TextBody textBody2 = this.GetEntry(i);
				HAlign hAlign2 = textBody2.HorizontalAlignment;
				if (hAlign != hAlign2)
				{
					return false;
				}
			}
			return true;
		}
	}

	public bool LockText
	{
		get
		{
			this.EnsureValid();
			this.Validate();
			TextBody textBody = this.GetEntry(0);
			// LockText is read from and written to the text body's IsAutoFit.
			bool result = textBody.IsAutoFit;
			return result;
		}
		set
		{
			this.EnsureValid();
			this.Validate();
			for (int i = 0; i < this.items.Count; i++)
			{
				TextBody textBody = this.GetEntry(i);
				textBody.IsAutoFit = value;
			}
			// Uses change kind const_4, unlike the alignment and orientation setters, which use
			// const_2.
			this.items.NotifyState(ObjectChangeKind.const_4);
		}
	}

	public bool LockTextDefined
	{
		get
		{
			this.EnsureValid();
			this.Validate();
			TextBody textBody = this.GetEntry(0);
			bool @bool = textBody.IsAutoFit;
			for (int i = 1; i < this.items.Count; i++)
			{
				TextBody textBody2 = this.GetEntry(i);
				bool bool2 = textBody2.IsAutoFit;
				if (@bool != bool2)
				{
					return false;
				}
			}
			return true;
		}
	}

	public TextOrientation Orientation
	{
		get
		{
			this.EnsureValid();
			this.Validate();
			TextOrientation result = this.GetEntry(0).Orientation;
			return result;
		}
		set
		{
			this.EnsureValid();
			this.Validate();
			int num = this.items.Count;
			for (int i = 0; i < num; i++)
			{
				this.GetEntry(i).Orientation = value;
			}
			this.items.NotifyState(ObjectChangeKind.const_2);
		}
	}

	public bool OrientationDefined
	{
		get
		{
			this.EnsureValid();
			this.Validate();
			// Compares the shapes' Id0088 property, not the text bodies that the Orientation
			// getter reads.
			bool result = ShapeHelpers.AllSameStyle(this.GetShapes(), PropertyBag.LinePropertyId.Id0088);
			return result;
		}
	}

	public VAlign VerticalAlignment
	{
		get
		{
			this.EnsureValid();
			this.Validate();
			TextBody textBody = this.GetEntry(0);
			VAlign result = textBody.VerticalAlignment;
			return result;
		}
		set
		{
			this.EnsureValid();
			this.Validate();
			for (int i = 0; i < this.items.Count; i++)
			{
				TextBody textBody = this.GetEntry(i);
				textBody.VerticalAlignment = value;
			}
			this.items.NotifyState(ObjectChangeKind.const_2);
		}
	}

	public bool VerticalAlignmentDefined
	{
		get
		{
			this.EnsureValid();
			this.Validate();
			TextBody textBody = this.GetEntry(0);
			VAlign vAlign = textBody.VerticalAlignment;
			for (int i = 1; i < this.items.Count; i++)
			{
				TextBody textBody2 = this.GetEntry(i);
				VAlign vAlign2 = textBody2.VerticalAlignment;
				if (vAlign != vAlign2)
				{
					return false;
				}
			}
			return true;
		}
	}

	public ICharacters Characters
	{
		get
		{
			this.EnsureValid();
			this.Validate();
			// Throws when the count is 0 as well as when it is above 1.
			this.EnsureSingleShape();
			TextBody textBody = this.GetEntry(0);
			// Covers the sole text body from position 0 with a fixed length of 32767.
			CharacterRange range = new CharacterRange(textBody, 0, 32767);
			return range;
		}
	}

	public ICharacters GetCharacters(int start, int length)
	{
		this.EnsureValid();
		this.Validate();
		this.EnsureSingleShape();
		TextBody textBody = this.GetEntry(0);
		// start and length are passed to CharacterRange unchanged and are not checked here.
		CharacterRange range = new CharacterRange(textBody, start, length);
		return range;
	}

	internal CharactersView(IItemCollection collection)
	{
		this.items = collection;
	}

	private void EnsureSingleShape()
	{
		if (this.items.Count != 1)
		{
			throw new InvalidOperationException("Invalid operation for IShapeRange with multiple shapes.");
		}
	}

	internal void Validate()
	{
	}

	[SpecialName]
	private IWorksheetShapes GetShapes()
	{
		// The collection must implement IWorksheetShapes, as ShapeRange does; otherwise the cast
		// throws InvalidCastException before the null test is reached.
		IWorksheetShapes shapes = (IWorksheetShapes)this.items;
		if (shapes == null)
		{
			throw new InvalidOperationException();
		}
		return shapes;
	}
}
