/*
 * Objects with a database id add a Preprocess hook, which PrefabDatabaseView calls while it builds
 * its lookup.
 */
namespace Ixbelor.AssetPipeline
{
    public interface IDatabaseRuntimePreprocessor : IHasDatabaseId
    {
        void Preprocess();
    }
}
