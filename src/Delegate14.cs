internal delegate void Delegate14<T>(ref T value);
