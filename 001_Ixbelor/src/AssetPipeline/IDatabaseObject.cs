/*
 * A contract for objects that have a settable uint Id, a name and a PreProcess step.
 */
namespace Ixbelor.AssetPipeline
{
    public interface IDatabaseObject
    {
        uint Id { get; set; }
        string name { get; }
        void PreProcess();
    }
}
