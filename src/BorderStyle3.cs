internal enum BorderStyle3
{
}
