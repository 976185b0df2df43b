/*
 * States of a remote page-print job, from login and selection through connecting and uploading to
 * completion or error.
 */
namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
    public enum RemoteJobState
    {
        Login,
        Select,
        Connecting,
        Uploading,
        UploadComplete,
        Error,
    }
}
