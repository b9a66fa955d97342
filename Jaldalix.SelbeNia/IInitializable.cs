/*
 * Declares a contract for objects that need a parameterless setup call.
 */
namespace Jaldalix.SelbeNia
{
    public interface IInitializable
    {
        void Initialize();
    }
}
