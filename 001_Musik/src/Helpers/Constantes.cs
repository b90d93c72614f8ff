/*
 * Image file names for the heart icon's liked and unliked states.
 */
namespace Musik.Helpers
{
    public class Constantes
    {
        public const string DonnerUnCoeur = "like.png";
        public const string ReprendreUnCoeur = "unlike.png";
    }
}
