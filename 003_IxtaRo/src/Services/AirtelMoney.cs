/*
 * Wraps HTTP calls to a mobile-money payment switch and to a payments site, using an HttpClient
 * the caller supplies. CashOut and CashIn post form fields to the switch and turn its reply into a
 * status number plus text. CheckStatus fetches a status document, and WaitTransactionValidation
 * polls the payments site until a transaction ID reports a final status. Every address goes
 * through BaseAddress, so one environment setting redirects all four calls.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.Xml;

namespace IxtaRo.Services
{
    /// <summary>
    /// One element of the JSON array returned by the status page; only the first element's status
    /// is read.
    /// </summary>
    public class StatusClass
    {
        public string status { get; set; }
    }

    public class AirtelMoney : ITelrovoMoney
    {
        /// <summary>
        /// The setting AIRTEL_MONEY_SERVER, when set, replaces both base addresses (the payments
        /// site and the Airtel switch), e.g. by a server on this machine.
        /// </summary>
        public static string BaseAddress(string defaultAddress) =>
            Environment.GetEnvironmentVariable("AIRTEL_MONEY_SERVER") ?? defaultAddress;

        /// <summary>
        /// Polls the status page for transacID every 3 seconds and returns null for status "200".
        /// Any other non-empty status ends the loop with a French message, which is specific for
        /// four listed codes. A failed HTTP status, an empty body, "[]" or a missing status counts
        /// as "not ready" and leads to another poll.
        /// </summary>
        public async Task<string> WaitTransactionValidation(HttpClient webclient, string transacID)
        {
            var client = webclient;
            bool bContinue = true;
            // Counts the remaining polls: 40, 39, and so on. The loop ends after the poll made at
            // 1, so at most 40 requests are sent, with about two minutes of waiting.
            int delay = 40;
            while (bContinue)
            {
                try
                {
                    var totalcontent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("transaction_id", transacID),
                        new KeyValuePair<string, string>("Content-Type", "multipart/form-data")
                    });

                    var response = await client.PostAsync(BaseAddress("https://payments.example/") + "airtel_status.php", totalcontent);

                    if (response != null && response.IsSuccessStatusCode && response.Content != null)
                    {
                        var rawresult = await response.Content.ReadAsStringAsync();
                        // An empty JSON array is treated like an empty body, so the loop waits and
                        // polls again.
                        if (!string.IsNullOrEmpty(rawresult) && (!rawresult.Equals("")) && (!rawresult.Equals("[]")))
                        {
                            var ResponseTab = JsonConvert.DeserializeObject<StatusClass[]>(rawresult);
                            if ((ResponseTab != null) && (ResponseTab.Length > 0) && (!string.IsNullOrEmpty(ResponseTab[0].status)))
                            {
                                if (ResponseTab[0].status == "200")
                                {
                                    return null;
                                }

                                else if (ResponseTab[0].status == "00068")
                                {
                                    return ("Messaage d'erreur : " + ResponseTab[0].status);
                                }
                                else if (ResponseTab[0].status == "60019")
                                {
                                    return ("Vous n'avez pas assez de fond dans votre Airtel Money. Veuillez le recharger au préalable");
                                }
                                else if (ResponseTab[0].status == "00409")
                                {
                                    return ("Messaage d'erreur : " + ResponseTab[0].status);
                                } 
                                
                                else if (ResponseTab[0].status == "00017")
                                {
                                    return ("Votre code secret semble incorrect. Veuillez saisir un code à 4 chiffres");
                                }


                                // Reached for any status not listed above; the whole raw JSON is
                                // appended, not just the code.
                                return ("Erreur :" + rawresult);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as a network or JSON error, ends polling at once. The
                    // host name is swapped for a display name, and the message reports the polls
                    // remaining: a failure on the third poll gives " / Delay = 38".
                    return (ex.Message.Replace("payments.example", "Wilkaï Transaction System") + " / Delay = " + delay.ToString());
                }

                // The 3 seconds between polls are awaited, so the calling thread is not blocked.
                await Task.Delay(3000);

                delay--;
                if (delay <= 0)
                    bContinue = false;
            }
            // Reached only when none of the 40 polls found a final status; the transaction ID is
            // included so the user can quote it.
            return ("Nous n'avons pas reçu la confirmation de la transaction avec Airtel Money.\nEn cas de soucis par rapport à votre achat, veuillez envoyer un email à d'adresse support@payments.example\nen mettant en sujet votre numéro de transaction : " + transacID);
        }

        /// <summary>
        /// Decodes the plain-text reply by position: the character at index 5 is the status digit,
        /// and everything from index 7 is the transaction ID. For "abcde1 T42" that gives (1,
        /// "T42"). A non-success HTTP status gives (99, "Erreur inconnue"). Nothing here catches
        /// exceptions, so network errors and replies shorter than seven characters throw to the
        /// caller.
        /// </summary>
        public async Task<KeyValuePair<int,String>> CashOut(HttpClient webclient, string merchantID, string merchantPWD, string transacID, string amount, string msisdn)
        {            
            var client = webclient;
            var totalcontent = new FormUrlEncodedContent(new[]
            {
                        new KeyValuePair<string, string>("merchantID", merchantID ),
                        new KeyValuePair<string, string>("merchantPWD", merchantPWD ),
                        new KeyValuePair<string, string>("transID", transacID ),
                        new KeyValuePair<string, string>("amount", amount ),                
                        new KeyValuePair<string, string>("action", "getID" ),
                        new KeyValuePair<string, string>("msisdn", msisdn ),
                        new KeyValuePair<string, string>("callbackUrl", "https://payments.example/airtel_validation.php" ),
                        new KeyValuePair<string, string>("Content-Type", "multipart/form-data")
                    });
            
            var response = await client.PostAsync(BaseAddress("https://www.tstcgb.com/") + "postswitch/epay000.php", totalcontent);
            
            if (response.IsSuccessStatusCode)
            {
                var responsestring = await response.Content.ReadAsStringAsync();
                // Subtracting '0' turns a digit character into its value, so '3' gives 3; a letter
                // such as 'A' gives 17 with no error.
                int myStatus = responsestring[5] - '0';
                string myTransactionID = responsestring.Substring(7);
                return new KeyValuePair<int, string>(myStatus, myTransactionID);  
            }

            else
            {
                return new KeyValuePair<int, string>(99, "Erreur inconnue");
            }
        }

        /// <summary>
        /// Returns TXNSTATUS parsed as an int, paired with the TXNMESSAGE text, from the XML
        /// reply's root. A non-success HTTP status gives (99, "Erreur inconnue"). Malformed XML,
        /// any of the four read nodes missing, or a non-numeric TXNSTATUS throws to the caller.
        /// </summary>
        public async Task<KeyValuePair<int, string>> CashIn(HttpClient webclient, string merchantID, string merchantPWD, string transacID, string amount, string msisdn)
        {
            var client = webclient;
            var content = new FormUrlEncodedContent(new[]
            {
                        new KeyValuePair<string, string>("merchantID", merchantID ),
                        new KeyValuePair<string, string>("merchantPWD", merchantPWD ),
                        new KeyValuePair<string, string>("transID", transacID ),
                        new KeyValuePair<string, string>("amount", amount ),
                        new KeyValuePair<string, string>("destinationMSISDN", msisdn )
                        
            });
            var response = await client.PostAsync(BaseAddress("https://www.tstcgb.com/") + "postswitch/tst-switch-cashin000.php", content);
            
            if (response.IsSuccessStatusCode)
            {
                var responsestring = await response.Content.ReadAsStringAsync();

                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the reply are not
                // fetched while it loads.
                doc.XmlResolver = null;
                doc.LoadXml(responsestring);
                //get the root element
                XmlNode root = doc.DocumentElement;
                //get the value inside the specific node

                string TRXID = root.SelectSingleNode("TRXID").InnerText;
                string sTXNSTATUS = root.SelectSingleNode("TXNSTATUS").InnerText;
                string TXNMESSAGE = root.SelectSingleNode("TXNMESSAGE").InnerText;
                string TXNEXTTRID = root.SelectSingleNode("TXNEXTTRID").InnerText;

                int TXNSTATUS = int.Parse(sTXNSTATUS);
                string myTransactionID = TXNMESSAGE;
                return new KeyValuePair<int, string>(TXNSTATUS, TXNMESSAGE);
            }

            else
            {
                return new KeyValuePair<int, string>(99, "Erreur inconnue");
            }

        }

        /// <summary>
        /// Returns the reply body unchanged on HTTP success and null otherwise. XDocument.Parse
        /// throws XmlException on a body that is not well-formed, so callers get well-formed XML
        /// text, null, or an exception.
        /// </summary>
        public async Task<string> CheckStatus(HttpClient webclient, string transID, string amount, string sourceMSISDN, string destMSISDN)
        {
            var client = webclient;
            // Each parameter is escaped before it is added to the URL.
            var urlstatus = BaseAddress("https://www.tstcgb.com/") + "switch/tst-paye-ci-status.php?externalID=" + Uri.EscapeDataString(transID) +
                "&amount=" + Uri.EscapeDataString(amount) + "&sourceMSISDN=" + Uri.EscapeDataString(sourceMSISDN) + "&destMSISDN=" + Uri.EscapeDataString(destMSISDN);
            var response = await client.GetAsync(urlstatus);
            if (response.IsSuccessStatusCode)
            {
                var rawresult = await response.Content.ReadAsStringAsync();
                var doc = XDocument.Parse(rawresult);
                return rawresult;
            }
            else
            {
                return null;
            }

        }
    }
}
