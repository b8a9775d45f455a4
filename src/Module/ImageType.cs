/*
 * Names the image formats the program tells apart, with Unknown first so that it is the default
 * value 0.
 */
namespace DorreTor.Module
{
	public enum ImageType
	{
		Unknown,
		Jpeg,
		Png,
		Webp
	}

}
