// The vendor library's base of raster image formats, which the layer export leaves out.
namespace GISSaaS.IO.Format
{
    public abstract class ImageFormatModel : FileFormatModel
    {
        protected ImageFormatModel()
        {
            IsRasterFile = true;
        }
    }
}
