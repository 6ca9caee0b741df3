internal class AutoShapePickerItem : PickerItem
{
	internal AutoShapePickerItem(object a, int i) : base(i) { }
}
