/*
 * Status code values for photobook replies: 0 for success and 20 when an update is required.
 */
namespace Obvivia.Reseller.SOLVATEC.Book
{
    enum StatusResponseCodes
    {
        Success = 0,
        UpdateRequired = 20,
    }
}
