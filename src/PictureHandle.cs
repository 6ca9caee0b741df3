/// <summary>
/// Abstract picture resource; PictureShape calls Release, then drops its reference.
/// </summary>
internal abstract class PictureHandle
{
        internal abstract void Release();
}
