/*
 * Interface requiring each implementer to provide one parameterless void RebuildLookup method.
 */
namespace SellaTro
{
    public interface I_JSONable
    {
        void RebuildLookup();
    }
}
