/// <summary>
/// A unit of work that BackgroundWorkQueue runs on its worker thread.
/// </summary>
internal delegate void QueuedAction();
