internal delegate TResult Delegate11<T, TResult>(T arg);
