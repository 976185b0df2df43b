/*
 * Declares the per-file upload operations that the page-print provider forwards to: start, send
 * data, end, and abort.
 */
namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
    public interface FileUploader
    {
        bool StartTransfer(string Filename, long FileLength, string FileType);
        bool TransferData(byte[] Data, long Count);             
        bool EndTransfer();
        void AbortTransfer();
    }
}
