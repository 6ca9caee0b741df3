using SpreadsheetGear.Shapes;

internal partial class DrawingTypes
{
	internal partial class ShapeImpl
	{
		/// <summary>
		/// The picture of a picture shape: the store entry its blip property refers to.
		/// </summary>
		internal class PictureShapeImpl : IPictureFormat
		{
			private readonly ShapeImpl shape;

			private CatalogEntry entry;

			internal PictureShapeImpl(ShapeImpl shape, CatalogEntry entry)
			{
				this.shape = shape;
				this.entry = entry;
				EnsureLoaded();
			}

			/// <summary>
			/// Makes the shape's blip property refer to the picture's entry, and the entry count
			/// that reference.
			/// </summary>
			internal void EnsureLoaded()
			{
				if (entry == null)
				{
					return;
				}
				PropertyBag.GradientStopOps properties = shape.Properties;
				int index;
				if (properties.Find(PropertyBag.LinePropertyId.Id0104, out index) == null)
				{
					entry.AddRef();
					properties.Merge(new PropertyBag(PropertyBag.LinePropertyId.Id0104, entry));
				}
			}

			/// <summary>
			/// The entry of the shape's blip property, else the picture's own.
			/// </summary>
			internal CatalogEntry GetEntry()
			{
				int index;
				PropertyBag property = shape.Properties.Find(PropertyBag.LinePropertyId.Id0104, out index);
				if (property != null && property.GetCatalogEntry() != null)
				{
					return property.GetCatalogEntry();
				}
				return entry;
			}

			internal PictureShapeImpl CloneFor(ShapeImpl target)
			{
				return new PictureShapeImpl(target, GetEntry());
			}

			/// <summary>
			/// Drops the shape's reference to the entry.
			/// </summary>
			internal void Release()
			{
				int index;
				PropertyBag property = shape.Properties.Find(PropertyBag.LinePropertyId.Id0104, out index);
				if (property != null)
				{
					shape.Properties.RemoveAt(index);
					property.Release();
				}
				entry = null;
			}
		}
	}
}
