internal class XmlReaderWrapper : System.IDisposable
{
	public virtual void Dispose() { }
}
