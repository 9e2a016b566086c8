/*
 * A Unity PropertyAttribute carrying three field display options; renaming is suggested by default
 * and the name suffix starts empty.
 */
namespace Ixbelor.AssetPipeline
{
    using UnityEngine;

    public class DataLinkAttribute : PropertyAttribute
    {
        public bool CompactCreateButton;
        public bool SuggestRenaming = true;
        public string SuggestedNameSuffix = "";
    }
}
