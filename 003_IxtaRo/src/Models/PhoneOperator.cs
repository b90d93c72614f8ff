/*
 * Lists the two mobile-money phone operators a phone can belong to.
 */
namespace IxtaRo.Models
{
    public enum PhoneOperator
    {
        AirtelCongo,

        MtnCongo,
    }
}
