/*
 * Declares an empty public class whose parameterless constructor does nothing and which holds no
 * state.
 */
using IxtaRo.Services;

namespace IxtaRo
{
    public class Lib
    {
        public Lib()
        {
        }
    }
}
