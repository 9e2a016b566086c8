// Stand-in anchors for plug-in namespaces the game imports without using anything from them.
namespace DG.Tweening.Core
{
    public sealed class TweenerCore<T1, T2, TPlugOptions>
    {
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }
}

namespace Plugins.Semver
{
    public sealed class SemVersion
    {
    }
}
