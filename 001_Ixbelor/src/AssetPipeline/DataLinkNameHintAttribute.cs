/*
 * A plain attribute that stores one read-only name hint string, set once through its constructor.
 */
namespace Ixbelor.AssetPipeline
{
    using System;

    public class DataLinkNameHintAttribute : Attribute
    {
        public readonly string NameHint;

        public DataLinkNameHintAttribute(string nameHint)
        {
            NameHint = nameHint;
        }
    }
}
