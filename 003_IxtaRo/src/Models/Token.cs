/*
 * Plain holder for an access token, its type, the owning user and integer timing values.
 */
namespace IxtaRo.Models
{
    public class Token
    {
        public string acces_token { get; set; }
        public string token_type { get; set; }
        public TelrovoUser user { get; set; }
        public int expire_in { get; set; }
        public int create_time { get; set; }
        public int expiration_time { get; set; }
    }
}
