/// <summary>
/// A parameterless callback: the reader invokes it for each attribute or child element, and the
/// renderers pass it as the drawing step to run under a temporary transform.
/// </summary>
internal delegate void ReaderCallback();
