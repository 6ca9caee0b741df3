internal class CellFormatter
{
}
