/*
 * Wraps a GDI+ image as a picture handle whose Release disposes the image.
 */
using System.Drawing;

internal class ImageHolder : PictureHandle
{
	internal Image Image()
	{
		return this.image;
	}

	internal override void Release()
	{
		this.Image().Dispose();
	}

	internal ImageHolder(Image image)
	{
		this.image = image;
	}

	private readonly Image image;
}
