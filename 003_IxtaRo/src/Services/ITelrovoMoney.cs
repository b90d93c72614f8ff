using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace IxtaRo.Services
{
    /// <summary>
    /// Every call uses the caller's HttpClient. Amounts are passed as strings, and msisdn is the
    /// subscriber's phone number.
    /// </summary>
    public interface ITelrovoMoney
    {
        /// <summary>
        /// Permet de faire un cash out
        /// </summary>
        /// <returns> Un Key value avec la clef en int c'est le code de la réponse 
        /// et la valeur en string le message de la transaction. </returns>
        Task<KeyValuePair<int, string>> CashOut(HttpClient webclient, string merchantID,
                                                string merchantPwd,
                                                string transID,
                                                string amount,
                                                string msisdn);

        /// <summary>
        /// Permet de faire un Cash in.
        /// </summary>
        /// <returns> Un Key value avec la clef en int c'est le code de la réponse 
        /// et la valeur en string le message de la transaction. </returns>
        Task<KeyValuePair<int, string>> CashIn(HttpClient webclient, string merchantID,
                                                string merchantPwd,
                                                string transID,
                                                string amount,
                                                string msisdn);

        /// <summary>
        /// Returns the raw status text for a transaction between a source and a destination number.
        /// </summary>
        Task<string> CheckStatus(HttpClient webclient, string transID, string amount,
                                string sourceMSISDN, string destMSISDN);
    }
}
