/*
 * Declares the file upload operations for photobook orders: starting a file, sending blocks of
 * data, ending with the number of bytes stored, and aborting.
 */
namespace Obvivia.Reseller.SOLVATEC.Book
{
    public interface FileUploader
    {
        bool StartTransfer(string Filename, long FileLength, string FileType);
        bool TransferData(byte[] Data, long Count);
        bool EndTransfer(out long FileBytesStored);
        void AbortTransfer();
    }
}
