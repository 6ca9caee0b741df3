internal class RowCache { }
