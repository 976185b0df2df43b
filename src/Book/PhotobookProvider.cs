/*
 * Declares the operations of a photobook order backend: the last status text, a connection test,
 * and user validation that returns an identity and a message. It also covers beginning an order
 * that returns a transfer block size, a check that the upload is ready, per-file transfer calls,
 * aborting, and finalizing with a URL.
 */
using Obvivia.Interfaces.OrderProvider;

namespace Obvivia.Reseller.SOLVATEC.Book
{
    internal interface PhotobookProvider
    {
        string LastStatusMessage { get; }
        void TestConnection();
        ValidateUserResponse ValidateUser(string Username, string Password, out string UserIdent, out string Message);
        bool BeginOrder(OrderWrapper UploadOrderData, CoverOrderInfo CoverInfo, out int TransferBlock);
        UploadReadyResponse IsReadyForUpload(out string Message);
        bool FinalizeUpload(out string URLJump);
        void AbortTransfer();
        bool StartTransfer(string Filename, long FileLength, string FileType);
        bool TransferData(byte[] Data, long Count);
        bool EndTransfer(out long FileBytesStored);
    }
}
