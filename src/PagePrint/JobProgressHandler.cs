/*
 * Delegate type for page-print handlers that receive JobProgressArgs from a sender.
 */
using System.Windows.Forms;

namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
    public delegate void JobProgressHandler(object sender, JobProgressArgs e);
}
