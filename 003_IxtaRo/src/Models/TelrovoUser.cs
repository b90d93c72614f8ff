/*
 * Profile record kept under the Users node. It holds identity fields and phones, plus location
 * fields that LoginUserInDatabaseAsync fills in from an IP lookup at login.
 */
using System;
using System.Collections.Generic;


namespace IxtaRo.Models
{
    public class TelrovoUser : TelrovoItem
    {
        public string Email { get; set; }

        public string Sexe { get; set; }

        public DateTime Birthday { get; set; }

        public string Token { get; set; }

        public List<TelrovoPhone> Phones { get; set; }

        private Dictionary<string, string> _profilsList;

        /// <summary>
        /// The Loc* and Ip values are copied onto the in-memory user at login, not entered by the
        /// user.
        /// </summary>
        public string LocCity { get; set; }
        public string LocCountry { get; set; }
        public string LocRegion { get; set; }
        public string Loc { get; set; }
        public string Ip { get; set; }
        public string LocOrg { get; set; }
        public string Profil { get; set; }

        public TelrovoPhone GetDefaultPhoneMoney(PhoneOperator oper)
        {
            var phones = Phones;
            return null;
        }
    }
}
