/*
 * Assets report validation problems by passing error messages to the supplied callback.
 */
namespace Ixbelor.AssetPipeline
{
    using System;

    public interface IValidatableAsset
    {
        void ValidateAsset(Action<string> returnError);
    }
}
