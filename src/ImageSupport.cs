// <summary>
// Utility functions for building thumbnails.
// </summary>
using System.Drawing;
using System.Drawing.Drawing2D;
 
namespace Obvivia.Reseller.SOLVATEC
{
    // <summary>
    // Resizing images.
    // </summary>
    public class ImageSupport
    {
		// ----------------------------------------------------------
		// <summary>
		// Load an image from disk. Resize it to a thumbnail.
		// The aspect ratio is kept and the background color is white.
		// </summary>
		public static Bitmap CreateThumbnail( string ImageFile, int ThumbnailSize )
        {
			// Returns null on any failure, such as a missing file or an unreadable image. The
			// caller owns the returned bitmap and must dispose it.
			try
            {
				Bitmap thumb = null;

				// FromFile keeps the file locked until the image is disposed, so the using block
				// releases it.
				using ( Bitmap imagefile = (Bitmap)Bitmap.FromFile( ImageFile ) )
                {
					int width   = ThumbnailSize;
					int height  = ThumbnailSize;

					// Preserve the aspect ratio.
					if ( imagefile.Width > imagefile.Height )
                    {
						// The longer side becomes ThumbnailSize with truncating division: 400x300
						// at 100 gives 100x75. A very thin image can give 0, which makes the
						// Bitmap constructor throw, so null is returned.
						height = imagefile.Height * width / imagefile.Width;
					}
                    else
                    {
						width = imagefile.Width * height / imagefile.Height;
					}

					// The source frame.
					Rectangle iframe = new Rectangle (
						0,
						0,
						imagefile.Width,
						imagefile.Height );

					// Create the thumbnail bitmap.
					thumb = new Bitmap( width, height );

					Rectangle oframe = new Rectangle (
						0,
						0,
						width,
						height );

					using ( Graphics gr = Graphics.FromImage( thumb ) )
                    {
						// The white fill shows through transparent parts of the source.
						gr.FillRectangle( Brushes.White, oframe );
						gr.InterpolationMode = InterpolationMode.High;
						gr.DrawImage( imagefile, oframe, iframe, GraphicsUnit.Pixel );					
					}
				}

				return thumb;
			}
			catch
            {
				return null;
			}
		}
	}
}
