using System.Collections.Generic;
using PlantsGame.Blocks;
using PlantsGame.Levels;
using UnityEngine;

namespace PlantsGame.Saving
{
    /// <summary>
    /// What a saved game holds. The running game (Game) and each save format's reader provide it.
    /// </summary>
    public interface ISavedGameData
    {
        ILevelData LevelData { get; }
        IEnumerable<IClumpItemData> ClumpItems { get; }
        int IncubatorCharge { get; }
        IItemDispenserData ItemDispenserData { get; }

        /// <summary>
        /// Null when the level's own lighting was used.
        /// </summary>
        ILightingPresetCustomData Lighting { get; }

        /// <summary>
        /// Null when no photo-mode viewpoint was stored.
        /// </summary>
        IEnumerable<ICameraViewpointData> Viewpoints { get; }
    }

    public interface ILevelData
    {
        string LevelId { get; }
        int StageIndex { get; }
        IReadOnlyCollection<ILevelContainerData> ContainerContents { get; }
    }

    public interface ILevelContainerData
    {
        string ContainerId { get; }
        IEnumerable<IBlockData> Blocks { get; }
        IEnumerable<IPlantData> Plants { get; }

        /// <summary>
        /// In the order of the container's stateful objects, which matters when no ObjectId is set.
        /// </summary>
        IEnumerable<IStatefulLevelObjectData> StatefulLevelObjects { get; }
    }

    /// <summary>
    /// Position and rotation are local to the level container.
    /// </summary>
    public interface IBlockData
    {
        uint DatabaseId { get; }
        Vector3 LocalPosition { get; }
        Quaternion LocalRotation { get; }
        int Variant { get; }
        bool Expended { get; }
    }

    public interface IPlantData
    {
        uint DatabaseId { get; }
        Vector3 LocalPosition { get; }
        Quaternion LocalRotation { get; }
        int Variant { get; }
        int Energy { get; }

        /// <summary>
        /// The root branch with its children, or null when no branches were stored.
        /// </summary>
        IBranchData BranchesAsTree();
    }

    public interface IBranchData
    {
        uint TemplateId { get; }
        Quaternion Rotation { get; }
        int ChildCount { get; }

        /// <summary>
        /// A child slot may be null where no branch grew.
        /// </summary>
        IReadOnlyList<IBranchData> Children { get; }
    }

    public interface IClumpItemData
    {
        uint DatabaseId { get; }
        int Variant { get; }
        bool Expended { get; }
        int Energy { get; }
    }

    /// <summary>
    /// A level object whose state is saved with the level, such as a light or a seed crate.
    /// </summary>
    public interface IStatefulLevelObject
    {
        /// <summary>
        /// 0 means the object is matched by its position in the container instead.
        /// </summary>
        uint ObjectId { get; }
        string name { get; }
        IStatefulLevelObjectData Save();
        void Load(IStatefulLevelObjectData data);
        void Reset();
    }

    public interface IStatefulLevelObjectData
    {
        uint ObjectId { get; }
        bool LightOn { get; }
        SeedContainerState SeedContainerState { get; }
    }

    public interface ILightingPresetCustomData
    {
        Color SunLightColorFilter { get; }
        float SunAngle { get; }
        Color FogColor { get; }
        IEnumerable<Color> SkyColors { get; }
    }

    public interface ICameraViewpointData
    {
        Vector3 Position { get; }
        Quaternion Rotation { get; }
        float FieldOfView { get; }
    }
}
