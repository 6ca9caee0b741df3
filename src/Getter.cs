/// <summary>
/// A one-argument function from T to TResult, shaped like Func&lt;T, TResult&gt;.
/// </summary>
internal delegate TResult Getter<T, TResult>(T arg);
