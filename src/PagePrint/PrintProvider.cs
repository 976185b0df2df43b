/*
 * Declares the page-print upload operations a provider implements: checking credentials, opening
 * an upload that reports a transfer block size, per-file start, data and end calls, aborting, and
 * closing the upload with a URL to open. PrintProviderPC and PrintProviderSimulation implement it.
 */
using System.Windows.Forms;

namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
    public interface PrintProvider
    {
        void TestConnection();
        bool ValidateUser(string Username, string Password, out string sUserId);
        bool StartUpload(string Username, string Password, int FileCount, string Target, string TargetFileType, out int TransferBlock);
        bool EndUpload(out string URLJump);
        void AbortTransfer();
        bool StartTransfer(string Filename, long FileLength, bool Transient, string FileType, out bool Required);
        bool TransferData(byte[] Data, long Count);
        bool EndTransfer();
    }
}
