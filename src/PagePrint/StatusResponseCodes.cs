/*
 * Status code values for page-print replies: 0 for success and 20 when an update is required.
 */
namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
    enum StatusResponseCodes
    {
        Success = 0,
        UpdateRequired = 20,
    }
}
