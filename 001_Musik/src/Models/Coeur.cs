/*
 * A like record tying a user to an object id, with its type and date.
 */
using System;
using IxtaRo.Models;

namespace Musik.Models
{
    public class Coeur : TelrovoItem
    {
        public string UserId { get; set; }
        public string Type { get; set; }
        public string ObjectId { get; set; }
        public DateTime Date { get; set; }
    }
}
