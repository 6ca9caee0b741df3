using System.Collections;

namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// Several shapes of one worksheet handled as one: setters write every shape, getters read the
	/// first, and each *Defined is true when all shapes agree.
	/// </summary>
	public interface IShapeRange : IEnumerable
	{
		IShape this[int index] { get; }

		AutoShapeType AutoShapeType { get; set; }

		bool AutoShapeTypeDefined { get; }

		int Count { get; }

		IFillFormat Fill { get; }

		double Height { get; set; }

		bool HeightDefined { get; }

		double Left { get; set; }

		bool LeftDefined { get; }

		ILineFormat Line { get; }

		bool LockAspectRatio { get; set; }

		bool LockAspectRatioDefined { get; }

		bool Locked { get; set; }

		bool LockedDefined { get; }

		Placement Placement { get; set; }

		bool PlacementDefined { get; }

		bool PrintObject { get; set; }

		bool PrintObjectDefined { get; }

		ISheet Sheet { get; }

		ITextFrame TextFrame { get; }

		double Top { get; set; }

		bool TopDefined { get; }

		double Width { get; set; }

		bool WidthDefined { get; }

		void BringForward();

		void BringToFront();

		void Delete();

		void IncrementLeft(double increment);

		void IncrementTop(double increment);

		void ScaleHeight(double factor, bool useOriginalSize, ScaleFrom position);

		void ScaleWidth(double factor, bool useOriginalSize, ScaleFrom position);

		void Select(bool replace);

		void SendBackward();

		void SendToBack();
	}
}
