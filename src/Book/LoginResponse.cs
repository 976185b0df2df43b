/*
 * Login result values with fixed numbers: failure is 0, success is 1 and update required is 2.
 */
namespace Obvivia.Reseller.SOLVATEC.Book
{
    public enum LoginResponse
    {
        Failure = 0,
        Success = 1,
        UpdateRequired = 2,
    }
}
