internal class GridLayout { }
