/*
 * Holds one protected method, Execute, whose body is empty.
 */
namespace PribeVio.Configurator;

public class _Imports
{
    protected void Execute()
    {
        
    }
}
