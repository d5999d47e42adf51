/*
 * Declares an empty class named Console in the exSystem namespace.
 */
namespace exSystem
{
    public class Console
    {
    }
}
