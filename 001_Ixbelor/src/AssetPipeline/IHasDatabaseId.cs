/*
 * A contract that exposes a uint database id that can be both read and written.
 */
namespace Ixbelor.AssetPipeline
{
    public interface IHasDatabaseId
    {
        uint DatabaseId { get; set; }
    }
}
