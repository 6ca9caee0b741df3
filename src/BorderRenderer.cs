internal class BorderRenderer
{
}
