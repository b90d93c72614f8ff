/*
 * A user's mobile-money phone: its operator, dialing prefix, number and default-payment flag.
 */
namespace IxtaRo.Models
{
    public class TelrovoPhone : TelrovoItem
    {
        public PhoneOperator Operator { get; set; }

        public string Indicatif { get; set; }

        public string PhoneNumber { get; set; }

        public bool IsDefaultPayment { get; set; }

        public TelrovoPhone()
        {

        }

    }
}
