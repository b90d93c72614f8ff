/*
 * An empty generic class with no members.
 */
namespace Musik.Models
{
    public class ValueCollection<T>
    {
    }
}
