/*
 * Delegate type for handlers that receive JobProgressArgs from a sender in the photobook
 * namespace.
 */
namespace Obvivia.Reseller.SOLVATEC.Book
{
    public delegate void JobProgressHandler(object sender, JobProgressArgs e);
}
