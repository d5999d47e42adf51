/*
 * Init takes a NetworkStream by reference and an optional console, and returns without using
 * either.
 */
namespace System.ExNet.Sockets
{
    public class AccessTest
    {
        public void Init(ref NetworkStream ns, exSystem.Console console = null) {}
    }
}
