internal delegate TResult EqualityDelegate<T1, T2, TResult>(T1 first, T2 second);
