// Stand-in for the SceneReference inspector helper: a serializable holder of a scene's asset path.
using System;

[Serializable]
public class SceneReference
{
    /// <summary>The scene asset's path, e.g. "Assets/Scenes/Chapter1.unity"; its scene name is the file name without extension.</summary>
    public string ScenePath = "";
}
