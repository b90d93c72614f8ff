/*
 * Maps a few two-letter country codes to display names, falling back to the code itself when no
 * name is known.
 */
using System.Collections.Generic;


namespace Musik.Helpers
{
    public class CountryLocator
    {
        static Dictionary<string, string> _countries = new Dictionary<string, string>{
            { "CG", "République du Congo" },
            {"MA","Maroc" },
            {"FR","France"},
        };

        public static string Translate(string code)
        {
            // Lookup is case-sensitive, so "fr" misses and comes back unchanged as "fr".
            if(!_countries.ContainsKey(code))
            {
                return code;
            }

            return _countries[code];
        }
    }
}
