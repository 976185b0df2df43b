/*
 * Answers to the upload-ready check: not ready is 0, ready is 1 and canceled is 2.
 */
namespace Obvivia.Reseller.SOLVATEC.Book
{
    public enum UploadReadyResponse
    {
        NotReady = 0,
        Ready = 1,
        Canceled = 2,
    }
}
