/*
 * Treats an ordered list of shapes on one worksheet as a single shape. Most members call Refresh,
 * which begins worksheet access, before reading. Property getters read the first shape, setters
 * assign each shape in turn, and *Defined properties compare every shape with the first. Z-order
 * methods work on the shapes as ordered by the sheet's shape layer. Constructors build the list
 * from an array, one shape, an existing list, or by joining ranges. TextFrame, Fill and Line
 * return wrappers over this range, and CharactersView reaches shapes through the IWorksheetShapes
 * and IItemCollection members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal class ShapeRange : IWorksheetItems, IWorksheetShapes, IItemCollection, IShapeRange, IEnumerable
{
	/// <summary>
	/// Order matters: index 0 supplies every getter's value, and Equals and GetHashCode compare
	/// position by position.
	/// </summary>
	private List<DrawingTypes.ShapeImpl> shapes;

	private Worksheet2 worksheet;

	public TextBody GetShape(int shapeIndex)
	{
		List<DrawingTypes.ShapeImpl> list = this.shapes;
		int index = shapeIndex;
		// Does not Refresh; it returns the text body of the shape at that list position.
		DrawingTypes.ShapeImpl shapeImpl = list[index];
		TextBody textBody = shapeImpl.GetTextBody();
		return textBody;
	}

	public override bool Equals(object obj)
	{
		ShapeRange other = obj as ShapeRange;
		if (other != null)
		{
			int num = this.Count;
			if (num == other.Count)
			{
				for (int i = 0; i < num; i++)
				{
					// Same shapes in a different order compare unequal; non-ShapeRange objects are
					// always unequal.
					if (this.shapes[i] != other.shapes[i])
					{
						return false;
					}
				}
				return true;
			}
		}
		return false;
	}

	public override int GetHashCode()
	{
		int num = this.Count;
		// Mixes the count and then each ID in list order, so it agrees with the order-sensitive
		// Equals.
		int hash = Hashing.Mix(num);
		for (int i = 0; i < num; i++)
		{
			hash = Hashing.Mix2(hash, this[i].ID);
		}
		return hash;
	}

	PropertyBag.GradientStopOps IWorksheetItems.this[int index]
	{
		get
		{
			// The explicit interface indexers give helpers a shape's property bag or the shape
			// itself without calling Refresh.
			return this.shapes[index].Properties;
		}
	}

	DrawingTypes.ShapeImpl IWorksheetShapes.this[int index]
	{
		get
		{
			return this.shapes[index];
		}
	}

	bool IWorksheetShapes.IsInternalControl
	{
		get
		{
			return false;
		}
	}

	public IShape this[int index]
	{
		get
		{
			this.Refresh();
			return this.shapes[index];
		}
	}

	public AutoShapeType AutoShapeType
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			// On an empty range, index 0 makes the list indexer throw ArgumentOutOfRangeException,
			// as in every getter of this kind.
			return @interface[0].AutoShapeType;
		}
		set
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			int num = this.Count;
			for (int i = 0; i < num; i++)
			{
				@interface[i].AutoShapeType = value;
			}
		}
	}

	public bool AutoShapeTypeDefined
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			AutoShapeType first = @interface[0].AutoShapeType;
			int num = this.Count;
			// Comparison starts at 1, so a single-shape range is always defined.
			for (int i = 1; i < num; i++)
			{
				if (@interface[i].AutoShapeType != first)
				{
					return false;
				}
			}
			return true;
		}
	}

	public int Count
	{
		get
		{
			this.Refresh();
			return this.shapes.Count;
		}
	}

	public IFillFormat Fill
	{
		get
		{
			// Builds a new FillFormat over this range on every access, passing false.
			return new FillFormat(this, false);
		}
	}

	public double Height
	{
		get
		{
			IWorksheetShapes @interface = this;
			// Height calls no Refresh itself; in the setter, reading Count still triggers one.
			return @interface[0].Height;
		}
		set
		{
			IWorksheetShapes @interface = this;
			int num = this.Count;
			for (int i = 0; i < num; i++)
			{
				@interface[i].Height = value;
			}
		}
	}

	public bool HeightDefined
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			double first = @interface[0].Height;
			int num = this.Count;
			for (int i = 1; i < num; i++)
			{
				// Exact double comparison, so heights differing by rounding count as undefined.
				if (@interface[i].Height != first)
				{
					return false;
				}
			}
			return true;
		}
	}

	public double Left
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			return @interface[0].Left;
		}
		set
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			int num = this.Count;
			for (int i = 0; i < num; i++)
			{
				@interface[i].Left = value;
			}
		}
	}

	public bool LeftDefined
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			double first = @interface[0].Left;
			int num = this.Count;
			for (int i = 1; i < num; i++)
			{
				if (@interface[i].Left != first)
				{
					return false;
				}
			}
			return true;
		}
	}

	public ILineFormat Line
	{
		get
		{
			return new LineFormat(this);
		}
	}

	public bool LockAspectRatio
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			return @interface[0].LockAspectRatio;
		}
		set
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			int num = this.Count;
			for (int i = 0; i < num; i++)
			{
				@interface[i].LockAspectRatio = value;
			}
		}
	}

	public bool LockAspectRatioDefined
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			bool first = @interface[0].LockAspectRatio;
			int num = this.Count;
			for (int i = 1; i < num; i++)
			{
				if (@interface[i].LockAspectRatio != first)
				{
					return false;
				}
			}
			return true;
		}
	}

	public bool Locked
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			return @interface[0].Locked;
		}
		set
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			int num = this.Count;
			for (int i = 0; i < num; i++)
			{
				@interface[i].Locked = value;
			}
		}
	}

	public bool LockedDefined
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			bool first = @interface[0].Locked;
			int num = this.Count;
			for (int i = 1; i < num; i++)
			{
				if (@interface[i].Locked != first)
				{
					return false;
				}
			}
			return true;
		}
	}

	public Placement Placement
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			return @interface[0].Placement;
		}
		set
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			int num = this.Count;
			for (int i = 0; i < num; i++)
			{
				@interface[i].Placement = value;
			}
		}
	}

	public bool PlacementDefined
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			Placement first = @interface[0].Placement;
			int num = this.Count;
			for (int i = 1; i < num; i++)
			{
				if (@interface[i].Placement != first)
				{
					return false;
				}
			}
			return true;
		}
	}

	public bool PrintObject
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			return @interface[0].PrintObject;
		}
		set
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			int num = this.Count;
			for (int i = 0; i < num; i++)
			{
				@interface[i].PrintObject = value;
			}
		}
	}

	public bool PrintObjectDefined
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			bool first = @interface[0].PrintObject;
			int num = this.Count;
			for (int i = 1; i < num; i++)
			{
				if (@interface[i].PrintObject != first)
				{
					return false;
				}
			}
			return true;
		}
	}

	public ISheet Sheet
	{
		get
		{
			return this.worksheet;
		}
	}

	public ITextFrame TextFrame
	{
		get
		{
			// Each access makes a new CharactersView on this range, so its edits go straight to
			// these shapes.
			CharactersView textFrame = new CharactersView(this);
			return textFrame;
		}
	}

	public double Top
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			return @interface[0].Top;
		}
		set
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			int num = this.Count;
			for (int i = 0; i < num; i++)
			{
				@interface[i].Top = value;
			}
		}
	}

	public bool TopDefined
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			double first = @interface[0].Top;
			int num = this.Count;
			for (int i = 1; i < num; i++)
			{
				if (@interface[i].Top != first)
				{
					return false;
				}
			}
			return true;
		}
	}

	public double Width
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			return @interface[0].Width;
		}
		set
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			int num = this.Count;
			for (int i = 0; i < num; i++)
			{
				@interface[i].Width = value;
			}
		}
	}

	public bool WidthDefined
	{
		get
		{
			this.Refresh();
			IWorksheetShapes @interface = this;
			double first = @interface[0].Width;
			int num = this.Count;
			for (int i = 1; i < num; i++)
			{
				if (@interface[i].Width != first)
				{
					return false;
				}
			}
			return true;
		}
	}

	public ShapeStyle Style
	{
		get
		{
			// Reads the first shape's style directly, without Refresh.
			ShapeStyle style = this.shapes[0].Style;
			ShapeStyle result = style;
			return result;
		}
	}

	public Worksheet2 Worksheet
	{
		get
		{
			return this.worksheet;
		}
	}

	public Workbook2 Workbook
	{
		get
		{
			return this.worksheet.parentWorkbook;
		}
	}

	public IEnumerator GetEnumerator()
	{
		this.Refresh();
		List<DrawingTypes.ShapeImpl> list = this.shapes;
		IEnumerator result = list.GetEnumerator();
		return result;
	}

	private DrawingTypes.ShapeImpl[] GetShapesInZOrder()
	{
		Worksheet2 sheet = this.worksheet;
		DrawingTypes.ShapeImpl[] array = sheet.ShapeLayer().GetInZOrder(this);
		return array;
	}

	public void BringForward()
	{
		this.Refresh();
		DrawingTypes.ShapeImpl[] array = this.GetShapesInZOrder();
		DrawingTypes.ShapeImpl shapeImpl = null;
		// Walks from the frontmost selected shape backwards. A shape moves only when the shape
		// just in front of it is not the previously visited selected shape. If B sits directly in
		// front of A and B's Next is null (the loop's initial value), B stays put, and A's Next is
		// B, so A stays too. The block keeps its order.
		for (int i = array.Length - 1; i >= 0; i--)
		{
			DrawingTypes.ShapeImpl shapeImpl2 = array[i];
			if (shapeImpl2.Next != shapeImpl)
			{
				array[i].BringForward();
			}
			shapeImpl = shapeImpl2;
		}
	}

	public void BringToFront()
	{
		this.Refresh();
		// Visits shapes back to front, so the selected shapes keep their relative order as each is
		// brought forward in turn.
		foreach (DrawingTypes.ShapeImpl shapeImpl in this.GetShapesInZOrder())
		{
			shapeImpl.BringToFront();
		}
	}

	public void Delete()
	{
		this.Refresh();
		int num = this.Count;
		// Deletes each listed shape, but does not remove the entries from this range's list.
		for (int i = 0; i < num; i++)
		{
			this.shapes[i].Delete();
		}
	}

	public void IncrementLeft(double increment)
	{
		this.Refresh();
		int num = this.Count;
		for (int i = 0; i < num; i++)
		{
			this.shapes[i].IncrementLeft(increment);
		}
	}

	public void IncrementTop(double increment)
	{
		this.Refresh();
		int num = this.Count;
		for (int i = 0; i < num; i++)
		{
			this.shapes[i].IncrementTop(increment);
		}
	}

	public void ScaleHeight(double factor, bool useOriginalSize, ScaleFrom position)
	{
		this.Refresh();
		int num = this.Count;
		for (int i = 0; i < num; i++)
		{
			this.shapes[i].ScaleHeight(factor, useOriginalSize, position);
		}
	}

	public void ScaleWidth(double factor, bool useOriginalSize, ScaleFrom position)
	{
		this.Refresh();
		int num = this.Count;
		for (int i = 0; i < num; i++)
		{
			this.shapes[i].ScaleWidth(factor, useOriginalSize, position);
		}
	}

	public void NotifyState(ObjectChangeKind kind)
	{
		// Forwards the whole range and the change kind to the worksheet's AddShape.
		this.worksheet.AddShape(this, kind);
	}

	public void SetUintProperty(PropertyBag.LinePropertyId id, uint value)
	{
		int num = this.Count;
		for (int i = 0; i < num; i++)
		{
			// Writes the raw value into each shape's property bag, then sends one const_2
			// notification for the range.
			this.shapes[i].Properties.SetValue(id, value);
		}
		this.NotifyState(ObjectChangeKind.const_2);
	}

	public void SetFlagProperty(PropertyBag.LinePropertyId id, uint mask, bool value)
	{
		int num = this.Count;
		for (int i = 0; i < num; i++)
		{
			this.shapes[i].Properties.SetBoolean(id, mask, value);
		}
		this.NotifyState(ObjectChangeKind.const_2);
	}

	public void Select(bool replace)
	{
		this.Refresh();
		Worksheet2 sheet = this.worksheet;
		// replace is passed through to the window's selection call.
		sheet.GetWindowInfo().SetSelection(this, replace);
	}

	public void SendBackward()
	{
		this.Refresh();
		DrawingTypes.ShapeImpl[] array = this.GetShapesInZOrder();
		DrawingTypes.ShapeImpl shapeImpl = null;
		// Mirror of BringForward: walks back to front and skips a shape whose Prev is the
		// previously visited selected shape.
		for (int i = 0; i < array.Length; i++)
		{
			DrawingTypes.ShapeImpl shapeImpl2 = array[i];
			if (shapeImpl2.Prev != shapeImpl)
			{
				array[i].SendBackward();
			}
			shapeImpl = shapeImpl2;
		}
	}

	public void SendToBack()
	{
		this.Refresh();
		DrawingTypes.ShapeImpl[] array = this.GetShapesInZOrder();
		// Visits front to back in reverse order, so shapes sent to the back in turn keep their
		// relative order.
		for (int i = array.Length - 1; i >= 0; i--)
		{
			array[i].SendToBack();
		}
	}

	internal ShapeRange(Worksheet2 sheet)
	{
		this.worksheet = sheet;
		this.shapes = new List<DrawingTypes.ShapeImpl>();
	}

	internal ShapeRange(Worksheet2 sheet, IShape[] shapeArray)
	{
		this.worksheet = sheet;
		int num = shapeArray.Length;
		List<DrawingTypes.ShapeImpl> list = new List<DrawingTypes.ShapeImpl>(num);
		this.shapes = list;
		for (int i = 0; i < num; i++)
		{
			List<DrawingTypes.ShapeImpl> list2 = this.shapes;
			IShape shape = shapeArray[i];
			// Each element must be a DrawingTypes.ShapeImpl, or the cast throws
			// InvalidCastException.
			DrawingTypes.ShapeImpl item = (DrawingTypes.ShapeImpl)shape;
			list2.Add(item);
		}
	}

	internal ShapeRange(Worksheet2 sheet, IShape singleShape)
	{
		this.worksheet = sheet;
		List<DrawingTypes.ShapeImpl> list = new List<DrawingTypes.ShapeImpl>(1);
		this.shapes = list;
		List<DrawingTypes.ShapeImpl> list2 = this.shapes;
		IShape shape = singleShape;
		DrawingTypes.ShapeImpl item = (DrawingTypes.ShapeImpl)shape;
		list2.Add(item);
	}

	internal ShapeRange(Worksheet2 sheet, List<DrawingTypes.ShapeImpl> shapeList)
	{
		this.worksheet = sheet;
		// The list is stored by reference, so later changes to the caller's list appear in this
		// range.
		this.shapes = shapeList;
	}

	internal ShapeRange(IShapeRange first, IShape shapeToAdd)
	{
		// Keeps the first range's worksheet and appends the new shape after its shapes; duplicates
		// are kept.
		ShapeRange source = (ShapeRange)first;
		this.worksheet = source.worksheet;
		List<DrawingTypes.ShapeImpl> list = new List<DrawingTypes.ShapeImpl>(source.Count + 1);
		this.shapes = list;
		this.shapes.AddRange(source.shapes);
		List<DrawingTypes.ShapeImpl> list2 = this.shapes;
		IShape shape = shapeToAdd;
		DrawingTypes.ShapeImpl item = (DrawingTypes.ShapeImpl)shape;
		list2.Add(item);
	}

	internal ShapeRange(IShapeRange first, IShapeRange second)
	{
		// Concatenates first then second, keeping duplicates; the worksheet comes from first only.
		ShapeRange range = (ShapeRange)first;
		ShapeRange other = (ShapeRange)second;
		this.worksheet = range.worksheet;
		List<DrawingTypes.ShapeImpl> list = new List<DrawingTypes.ShapeImpl>(range.Count + other.Count);
		this.shapes = list;
		this.shapes.AddRange(range.shapes);
		this.shapes.AddRange(other.shapes);
	}

	public void Refresh()
	{
		// Count calls this too, so loops that read Count also refresh.
		this.Worksheet.BeginAccess();
	}

	internal bool Contains(DrawingTypes.ShapeImpl shape)
	{
		bool result = this.shapes.Contains(shape);
		return result;
	}
}
