// The vendor library's description of a file or database format, as the format dialogs list it.
namespace GISSaaS.IO.Format
{
    public interface IFileFormat
    {
        string Name { get; }

        string Extension { get; }

        bool IsInputEnabled { get; }

        bool IsOutputEnabled { get; }

        bool IsRasterFile { get; }
    }
}
