namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// One shape on a worksheet.
	/// </summary>
	public interface IShape
	{
		/// <summary>
		/// AutoShapeType and the position, size, flip and lock members have setters. ID, Sheet,
		/// Type, TopLeftCell and BottomRightCell are get-only.
		/// </summary>
		AutoShapeType AutoShapeType { get; set; }

		IRange BottomRightCell { get; }

		SpreadsheetGear.Charts.IChart Chart { get; }

		IControlFormat ControlFormat { get; }

		IFillFormat Fill { get; }

		FormControlType FormControlType { get; }

		bool HasChart { get; }

		double Height { get; set; }

		bool HorizontalFlip { get; set; }

		int ID { get; }

		double Left { get; set; }

		ILineFormat Line { get; }

		bool LockAspectRatio { get; set; }

		bool Locked { get; set; }

		string Name { get; set; }

		IPictureFormat PictureFormat { get; }
		Placement Placement { get; set; }

		bool PrintObject { get; set; }

		ISheet Sheet { get; }

		ITextFrame TextFrame { get; }

		double Top { get; set; }

		IRange TopLeftCell { get; }

		ShapeType Type { get; }

		bool VerticalFlip { get; set; }

		bool Visible { get; set; }

		double Width { get; set; }

		void BringForward();
		void BringToFront();
		void Delete();
		void IncrementLeft(double increment);
		void IncrementTop(double increment);
		/// <summary>
		/// Each scale call takes a factor, whether to use the original size, and a ScaleFrom
		/// anchor.
		/// </summary>
		void ScaleHeight(double factor, bool useOriginalSize, ScaleFrom position);
		void ScaleWidth(double factor, bool useOriginalSize, ScaleFrom position);
		void Select(bool replace);
		void SendBackward();
		void SendToBack();
	}
}
