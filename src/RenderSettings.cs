internal class RenderSettings
{
}
