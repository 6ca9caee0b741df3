namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// An enum value with the text a list shows for it (bind with DisplayMember "Text").
	/// </summary>
	public class EnumDetail<T>
	{
		private readonly string text;
		private readonly T value;

		protected EnumDetail(string text, T value)
		{
			this.text = text;
			this.value = value;
		}

		public string Text
		{
			get { return text; }
		}

		public T Value
		{
			get { return value; }
		}
	}
}
