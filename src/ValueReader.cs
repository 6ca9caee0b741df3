internal delegate T ValueReader<T>();
