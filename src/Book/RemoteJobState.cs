/*
 * States of a remote photobook job, from login and order options through uploading to completion,
 * error or cancellation.
 */
namespace Obvivia.Reseller.SOLVATEC.Book
{
    public enum RemoteJobState
    {
        Login,
        OrderOptions,
        StartOrder,
        WaitingToUpload,
        Uploading,
        UploadComplete,
        Error,
        Canceled,
    }
}
