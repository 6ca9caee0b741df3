using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal partial class DrawingTypes
{
	/// <summary>
	/// One shape on a worksheet: its cell anchor, drawing properties, text and the object it
	/// carries (chart, picture, comment or form control). Shapes of a sheet sit in their
	/// collection in z-order, back to front, linked through Prev and Next.
	/// </summary>
	internal partial class ShapeImpl : IShape, IWorkbookContext, TextBody.ITextBodyHost
	{
		/// <summary>
		/// Whether a comment or prompt shape shows over the sheet: hidden, popped up by the pointer
		/// or a validation prompt, or shown for editing.
		/// </summary>
		internal enum PopState
		{
			Hidden,
			PoppedUp,
			Shown
		}

		/// <summary>
		/// The cell anchor of a shape: each corner is a cell index plus the fraction of that cell,
		/// so 2.5 is half way into column or row 2.
		/// </summary>
		internal sealed class ShapeAnchor
		{
			internal double Column1;

			internal double Row1;

			internal double Column2;

			internal double Row2;

			internal ShapeAnchor(double column1, double row1, double column2, double row2)
			{
				Column1 = column1;
				Row1 = row1;
				Column2 = column2;
				Row2 = row2;
			}

			internal ShapeAnchor Clone()
			{
				return new ShapeAnchor(Column1, Row1, Column2, Row2);
			}

			internal int FirstColumn()
			{
				return (int)Column1;
			}

			internal int FirstRow()
			{
				return (int)Row1;
			}

			internal int LastColumn()
			{
				return (int)Column2;
			}

			internal int LastRow()
			{
				return (int)Row2;
			}

			internal void OffsetRows(int count)
			{
				Row1 += count;
				Row2 += count;
			}

			internal void OffsetColumns(int count)
			{
				Column1 += count;
				Column2 += count;
			}
		}

		private readonly ShapeCollection owner;

		private readonly int id;

		private string name;

		private ShapeType type;

		private AutoShapeType autoShapeType;

		private Placement placement;

		private ShapeAnchor anchor;

		private bool lockAspectRatio;

		private bool visible = true;

		private bool horizontalFlip;

		private bool verticalFlip;

		private bool deleted;

		private PopState poppedUp;

		private double textRotation;

		private bool textStacked;

		private bool textRotationSet;

		private readonly PropertyBag.GradientStopOps properties;

		private ShapeStyle style;

		private TextBody text;

		private ChartAdapter chart;

		private ControlEnums obj;

		private PictureShapeImpl picture;

		private double originalWidth;

		private double originalHeight;

		internal ShapeImpl Prev;

		internal ShapeImpl Next;

		internal ShapeImpl(ShapeCollection owner, int id, ShapeType type, ControlEnums.ObjType objType, int objectId, ShapeAnchor anchor)
		{
			this.owner = owner;
			this.id = id;
			this.type = type;
			this.anchor = anchor;
			placement = (type == ShapeType.Comment) ? Placement.FreeFloating : Placement.MoveAndSize;
			properties = new PropertyBag.GradientStopOps(this);
			obj = new ControlEnums(this, objType, objectId, ControlEnums.ShapeFlags.LockedPrintableBit14);
			originalWidth = Width;
			originalHeight = Height;
		}

		#region Identity

		/// <summary>
		/// The drawing-layer shape id.
		/// </summary>
		internal int MsoID
		{
			get { return id; }
		}

		public int ID
		{
			get { return id; }
		}

		/// <summary>
		/// The id of the sheet object record.
		/// </summary>
		internal int ObjID
		{
			get { return obj.GetObjectId(); }
		}

		internal ControlEnums Obj
		{
			get { return obj; }
		}

		internal Worksheet2 Worksheet
		{
			get { return owner.Worksheet; }
		}

		internal ShapeCollection Collection
		{
			get { return owner; }
		}

		public ISheet Sheet
		{
			get { return owner.Worksheet; }
		}

		/// <summary>
		/// The name given to the shape, or its kind and id.
		/// </summary>
		public string Name
		{
			get
			{
				if (name != null)
				{
					return name;
				}
				return obj.GetTypeName() + " " + id;
			}
			set
			{
				name = value;
				NotifyChanged(ObjectChangeKind.const_2);
			}
		}

		public ShapeType Type
		{
			get { return type; }
		}

		public AutoShapeType AutoShapeType
		{
			get
			{
				if (type != ShapeType.AutoShape)
				{
					return AutoShapeType.Mixed;
				}
				return autoShapeType;
			}
			set
			{
				if (type != ShapeType.AutoShape)
				{
					throw new InvalidOperationException("The shape is not an auto shape.");
				}
				autoShapeType = value;
				NotifyChanged(ObjectChangeKind.const_2);
			}
		}

		public FormControlType FormControlType
		{
			get
			{
				// Read for every shape by the selection's flags (ShapeHelpers2.GetShapeFlags), which
				// use it only for form controls: other shapes give the first type.
				if (type != ShapeType.FormControl)
				{
					return default(FormControlType);
				}
				return ToFormControlType(obj.GetObjType());
			}
		}

		internal static FormControlType ToFormControlType(ControlEnums.ObjType objType)
		{
			switch (objType)
			{
				case ControlEnums.ObjType.CheckBox:
					return FormControlType.CheckBox;
				case ControlEnums.ObjType.ComboBox:
					return FormControlType.DropDown;
				case ControlEnums.ObjType.GroupBox:
					return FormControlType.GroupBox;
				case ControlEnums.ObjType.Label:
					return FormControlType.Label;
				case ControlEnums.ObjType.ListBox:
					return FormControlType.ListBox;
				case ControlEnums.ObjType.OptionButton:
					return FormControlType.OptionButton;
				case ControlEnums.ObjType.ScrollBar:
					return FormControlType.ScrollBar;
				case ControlEnums.ObjType.Spinner:
					return FormControlType.Spinner;
				default:
					return FormControlType.ButtonControl;
			}
		}

		internal static ControlEnums.ObjType ToObjType(FormControlType controlType)
		{
			switch (controlType)
			{
				case FormControlType.CheckBox:
					return ControlEnums.ObjType.CheckBox;
				case FormControlType.DropDown:
					return ControlEnums.ObjType.ComboBox;
				case FormControlType.GroupBox:
					return ControlEnums.ObjType.GroupBox;
				case FormControlType.Label:
					return ControlEnums.ObjType.Label;
				case FormControlType.ListBox:
					return ControlEnums.ObjType.ListBox;
				case FormControlType.OptionButton:
					return ControlEnums.ObjType.OptionButton;
				case FormControlType.ScrollBar:
					return ControlEnums.ObjType.ScrollBar;
				case FormControlType.Spinner:
					return ControlEnums.ObjType.Spinner;
				default:
					return ControlEnums.ObjType.Button;
			}
		}

		/// <summary>
		/// The outermost shape this one belongs to; shapes here are not grouped, so it is the
		/// shape itself.
		/// </summary>
		internal IShape TopLevelShape
		{
			get { return this; }
		}

		#endregion

		#region Position and size

		internal ShapeAnchor GetAnchor()
		{
			owner.PlaceKept();
			return anchor;
		}

		internal void SetAnchor(ShapeAnchor value)
		{
			owner.PlaceKept();
			anchor = value;
			NotifyChanged(ObjectChangeKind.const_1);
		}

		private Worksheet2.ColumnOutline WindowInfo()
		{
			return owner.Worksheet.GetWindowInfo();
		}

		public double Left
		{
			get { return WindowInfo().ColumnToPoints(GetAnchor().Column1); }
			set { SetBounds(value, Top, Width, Height); }
		}

		public double Top
		{
			get { return WindowInfo().RowToPoints(GetAnchor().Row1); }
			set { SetBounds(Left, value, Width, Height); }
		}

		public double Width
		{
			get { return WindowInfo().ColumnToPoints(GetAnchor().Column2) - Left; }
			set
			{
				CheckSize(value);
				double height = Height;
				double width = Width;
				if (lockAspectRatio && width > 0.0)
				{
					height = height * value / width;
				}
				SetBounds(Left, Top, value, height);
			}
		}

		public double Height
		{
			get { return WindowInfo().RowToPoints(GetAnchor().Row2) - Top; }
			set
			{
				CheckSize(value);
				double width = Width;
				double height = Height;
				if (lockAspectRatio && height > 0.0)
				{
					width = width * value / height;
				}
				SetBounds(Left, Top, width, value);
			}
		}

		private static void CheckSize(double value)
		{
			if (value < 0.0 || double.IsNaN(value))
			{
				throw new ArgumentOutOfRangeException("value", "The size must be 0 or more.");
			}
		}

		/// <summary>
		/// Places the shape at the point bounds, anchoring each corner to the cell under it.
		/// </summary>
		internal void SetBounds(double left, double top, double width, double height)
		{
			Worksheet2.ColumnOutline info = WindowInfo();
			owner.PlaceKept();
			left = Math.Max(0.0, left);
			top = Math.Max(0.0, top);
			anchor = new ShapeAnchor(info.PointsToColumn(left), info.PointsToRow(top), info.PointsToColumn(left + width), info.PointsToRow(top + height));
			NotifyChanged(ObjectChangeKind.const_1);
		}

		public void IncrementLeft(double increment)
		{
			Left = Left + increment;
		}

		public void IncrementTop(double increment)
		{
			Top = Top + increment;
		}

		/// <summary>
		/// Scales the height by the factor, of the current height or of the original one; the
		/// position keeps the top edge, the middle or the bottom edge in place.
		/// </summary>
		public void ScaleHeight(double factor, bool useOriginalSize, ScaleFrom position)
		{
			double top = Top;
			double height = Height;
			double newHeight = (useOriginalSize ? originalHeight : height) * factor;
			switch (position)
			{
				case ScaleFrom.Middle:
					top += (height - newHeight) / 2.0;
					break;
				case ScaleFrom.BottomRight:
					top += height - newHeight;
					break;
			}
			SetBounds(Left, top, Width, newHeight);
		}

		public void ScaleWidth(double factor, bool useOriginalSize, ScaleFrom position)
		{
			double left = Left;
			double width = Width;
			double newWidth = (useOriginalSize ? originalWidth : width) * factor;
			switch (position)
			{
				case ScaleFrom.Middle:
					left += (width - newWidth) / 2.0;
					break;
				case ScaleFrom.BottomRight:
					left += width - newWidth;
					break;
			}
			SetBounds(left, Top, newWidth, Height);
		}

		public IRange TopLeftCell
		{
			get { return ((IWorksheet)owner.Worksheet).Cells[GetAnchor().FirstRow(), GetAnchor().FirstColumn()]; }
		}

		public IRange BottomRightCell
		{
			get { return ((IWorksheet)owner.Worksheet).Cells[GetAnchor().LastRow(), GetAnchor().LastColumn()]; }
		}

		public Placement Placement
		{
			get { return placement; }
			set
			{
				placement = value;
				NotifyChanged(ObjectChangeKind.const_2);
			}
		}

		public bool LockAspectRatio
		{
			get { return lockAspectRatio; }
			set
			{
				lockAspectRatio = value;
				NotifyChanged(ObjectChangeKind.const_2);
			}
		}

		public bool HorizontalFlip
		{
			get { return horizontalFlip; }
			set
			{
				horizontalFlip = value;
				NotifyChanged(ObjectChangeKind.const_2);
			}
		}

		public bool VerticalFlip
		{
			get { return verticalFlip; }
			set
			{
				verticalFlip = value;
				NotifyChanged(ObjectChangeKind.const_2);
			}
		}

		#endregion

		#region State

		public bool Visible
		{
			get { return visible; }
			set
			{
				if (visible != value)
				{
					visible = value;
					NotifyChanged(ObjectChangeKind.const_0);
				}
			}
		}

		public bool Locked
		{
			get { return obj.IsLocked(); }
			set
			{
				obj.SetLocked(value);
				NotifyChanged(ObjectChangeKind.const_2);
			}
		}

		public bool PrintObject
		{
			get { return obj.IsPrintable(); }
			set
			{
				obj.SetPrintable(value);
				NotifyChanged(ObjectChangeKind.const_2);
			}
		}

		internal PopState PoppedUp
		{
			get { return poppedUp; }
			set
			{
				if (poppedUp != value)
				{
					poppedUp = value;
					NotifyChanged(ObjectChangeKind.const_0);
				}
			}
		}

		internal bool IsDeleted
		{
			get { return deleted; }
		}

		public void Select(bool replace)
		{
			WindowInfo().SetSelection(new ShapeRange(owner.Worksheet, this), replace);
		}

		public void Delete()
		{
			owner.Remove(this);
		}

		/// <summary>
		/// Drops what the shape holds once it has left its collection.
		/// </summary>
		internal void Release()
		{
			deleted = true;
			if (chart != null)
			{
				chart = null;
			}
			if (picture != null)
			{
				picture.Release();
			}
			obj.ReleaseRecords();
		}

		public void BringForward()
		{
			owner.MoveInZOrder(this, owner.IndexOf(this) + 1);
		}

		public void BringToFront()
		{
			owner.MoveInZOrder(this, owner.Count - 1);
		}

		public void SendBackward()
		{
			owner.MoveInZOrder(this, owner.IndexOf(this) - 1);
		}

		public void SendToBack()
		{
			owner.MoveInZOrder(this, 0);
		}

		/// <summary>
		/// Tells the sheet and the view that the shape changed.
		/// </summary>
		internal void NotifyChanged(ObjectChangeKind kind)
		{
			owner.Worksheet.AddShape(new ShapeRange(owner.Worksheet, this), kind);
		}

		/// <summary>
		/// A part of the format changed.
		/// </summary>
		internal void NotifyFormatChanged(MarkerStyle2 part)
		{
			NotifyChanged(ObjectChangeKind.const_2);
		}

		/// <summary>
		/// Something the shape shows changed, its chart or its control.
		/// </summary>
		internal void NotifyModified()
		{
			NotifyChanged(ObjectChangeKind.const_2);
		}

		/// <summary>
		/// The picture the properties refer to was replaced.
		/// </summary>
		internal void NotifyPictureReference()
		{
			NotifyChanged(ObjectChangeKind.const_2);
		}

		#endregion

		#region Formats and content

		internal PropertyBag.GradientStopOps Properties
		{
			get { return properties; }
		}

		internal ShapeStyle Style
		{
			get { return style; }
			set { style = value; }
		}

		public IFillFormat Fill
		{
			get { return new FillFormat(new ShapeRange(owner.Worksheet, this), false); }
		}

		public ILineFormat Line
		{
			get { return new LineFormat(new ShapeRange(owner.Worksheet, this)); }
		}

		public ITextFrame TextFrame
		{
			get { return new CharactersView(new ShapeRange(owner.Worksheet, this)); }
		}

		/// <summary>
		/// The text of the shape, created empty when first asked for.
		/// </summary>
		internal TextBody GetTextBody()
		{
			if (text == null)
			{
				text = new TextBody(this, null);
			}
			return text;
		}

		internal void SetTextBody(TextBody value)
		{
			text = value;
		}

		/// <summary>
		/// Whether the shape holds a text frame, empty or not, as a form control does from the start.
		/// </summary>
		internal bool HasText
		{
			get { return text != null; }
		}

		internal ShapeNote Note
		{
			get { return text as ShapeNote; }
		}

		internal IComment Comment
		{
			get { return text as ShapeNote; }
		}

		public bool HasChart
		{
			get { return chart != null; }
		}

		public SpreadsheetGear.Charts.IChart Chart
		{
			get
			{
				if (chart == null)
				{
					throw new InvalidOperationException("The shape has no chart.");
				}
				return chart;
			}
		}

		internal ChartAdapter GetChart()
		{
			return chart;
		}

		internal void SetChart(ChartAdapter value)
		{
			chart = value;
		}

		public IPictureFormat PictureFormat
		{
			get
			{
				if (picture == null)
				{
					throw new InvalidOperationException("The shape is not a picture.");
				}
				return picture;
			}
		}

		internal void SetPicture(PictureShapeImpl value)
		{
			picture = value;
		}

		public IControlFormat ControlFormat
		{
			get
			{
				obj.EnsureNotInternal();
				return InternalControlFormat;
			}
		}

		/// <summary>
		/// The control view of the shape, internal shapes included.
		/// </summary>
		internal ControlShape InternalControlFormat
		{
			get
			{
				if (type != ShapeType.FormControl && type != ShapeType.Comment)
				{
					throw new InvalidOperationException("The shape is not a form control.");
				}
				return new ControlShape(this);
			}
		}

		#endregion

		#region IWorkbookContext

		ShapeStyle IWorkbookContext.Style
		{
			get { return style; }
		}

		Workbook2 IWorkbookContext.Workbook
		{
			get { return owner.Workbook; }
		}

		void IWorkbookContext.OnFormatChanged(MarkerStyle2 kind)
		{
			NotifyFormatChanged(kind);
		}

		void IWorkbookContext.NotifyPictureReference()
		{
			NotifyPictureReference();
		}

		#endregion

		#region TextBody.ITextBodyHost

		/// <summary>
		/// Comments and form controls keep their text the way the binary format lays it out.
		/// </summary>
		bool TextBody.ITextBodyHost.UseLegacyLayout
		{
			get { return type == ShapeType.Comment || type == ShapeType.FormControl; }
		}

		PropertyBag.GradientStopOps TextBody.ITextBodyHost.Properties
		{
			get { return properties; }
		}

		Worksheet2 TextBody.ITextBodyHost.Worksheet
		{
			get { return owner.Worksheet; }
		}

		/// <summary>
		/// A shape holds no run format of its own besides its text.
		/// </summary>
		bool TextBody.ITextBodyHost.HasCustomRunFormat(bool create)
		{
			return false;
		}

		void TextBody.ITextBodyHost.NotifyState(ObjectChangeKind kind)
		{
			NotifyChanged(kind);
		}

		/// <summary>
		/// Text runs start from the workbook's default font.
		/// </summary>
		CellFormat TextBody.ITextBodyHost.GetDefaultRunFormat(bool create)
		{
			return owner.Workbook.GetCellStyleHelper();
		}

		/// <summary>
		/// The text a shape shows has no other source than its text body.
		/// </summary>
		string TextBody.ITextBodyHost.GetFallbackText()
		{
			return null;
		}

		void TextBody.ITextBodyHost.Refresh()
		{
			NotifyModified();
		}

		void TextBody.ITextBodyHost.GetRotation(out double angle, out bool stacked, out bool isDefault)
		{
			angle = textRotation;
			stacked = textStacked;
			isDefault = !textRotationSet;
		}

		void TextBody.ITextBodyHost.SetRotation(double angle, bool stacked)
		{
			textRotation = angle;
			textStacked = stacked;
			textRotationSet = true;
		}

		/// <summary>
		/// Run formats are taken as they are.
		/// </summary>
		void TextBody.ITextBodyHost.ApplyRunFormat(CellFormat format)
		{
		}

		#endregion

		/// <summary>
		/// A copy of the shape for another collection: the anchor, formats, text and the carried
		/// object are copied.
		/// </summary>
		internal ShapeImpl CloneInto(ShapeCollection target, ShapeAnchor targetAnchor)
		{
			ShapeImpl copy = new ShapeImpl(target, target.NextShapeId(), type, obj.GetObjType(), 0, targetAnchor);
			copy.obj = obj.CloneForShape(copy, target.Worksheet.NextObjectId());
			copy.name = name;
			copy.autoShapeType = autoShapeType;
			copy.placement = placement;
			copy.lockAspectRatio = lockAspectRatio;
			copy.visible = visible;
			copy.horizontalFlip = horizontalFlip;
			copy.verticalFlip = verticalFlip;
			copy.textRotation = textRotation;
			copy.textStacked = textStacked;
			copy.textRotationSet = textRotationSet;
			copy.properties.AddRange(properties);
			if (style != null)
			{
				copy.style = new ShapeStyle(style);
			}
			if (text != null)
			{
				copy.text = text.Clone(copy);
			}
			if (chart != null)
			{
				copy.chart = chart.CloneChart(target.Worksheet, copy);
			}
			if (picture != null)
			{
				copy.picture = picture.CloneFor(copy);
			}
			return copy;
		}
	}
}
