using System;
using System.Collections.Generic;
using System.Linq;
using PlantsGame.Levels;
using UnityEngine;

namespace PlantsGame.Saving.V2
{
    /// <summary>
    /// Reads the "data" entry of version 2 saves, written with JsonUtility in the field layout
    /// below, and presents it as the current saved game data. Version 2 kept no lighting, no
    /// viewpoints and no plant branches, and the pile held only database ids.
    /// </summary>
    [Serializable]
    public class SavedGameSerializedDataV2 : ISavedGameData, ILevelData, IItemDispenserData
    {
        public string LevelId;
        public List<LevelContainerStateV2> LevelContainerStates;
        public int StageIndex;
        public List<uint> BlocksOnPile;
        public List<uint> SeedsOnPile;
        public float IncubatorEnergy;
        public ItemDispenserStateV2 FreeItemDispenserState;

        ILevelData ISavedGameData.LevelData => this;

        IEnumerable<IClumpItemData> ISavedGameData.ClumpItems =>
            (BlocksOnPile ?? new List<uint>()).Concat(SeedsOnPile ?? new List<uint>())
            .Select(id => (IClumpItemData)new PileItemV2 { DatabaseId = id });

        int ISavedGameData.IncubatorCharge => Mathf.RoundToInt(IncubatorEnergy);
        IItemDispenserData ISavedGameData.ItemDispenserData => this;
        ILightingPresetCustomData ISavedGameData.Lighting => null;
        IEnumerable<ICameraViewpointData> ISavedGameData.Viewpoints => null;

        string ILevelData.LevelId => LevelId;
        int ILevelData.StageIndex => StageIndex;

        IReadOnlyCollection<ILevelContainerData> ILevelData.ContainerContents =>
            (IReadOnlyCollection<ILevelContainerData>)LevelContainerStates ?? Array.Empty<ILevelContainerData>();

        int IItemDispenserData.BatchIndex => FreeItemDispenserState?.SetIndex ?? 0;
        int IItemDispenserData.BatchRepeat => FreeItemDispenserState?.CurrentRepeat ?? 0;

        private class PileItemV2 : IClumpItemData
        {
            public uint DatabaseId { get; set; }
            public int Variant => 0;
            public bool Expended => false;
            public int Energy => 0;
        }
    }

    [Serializable]
    public class LevelContainerStateV2 : ILevelContainerData
    {
        public string Id;
        public List<BlockDataV2> PlayerBlocks;
        public List<PlantDataV2> Plants;

        /// <summary>
        /// One int per stateful object, in the container's order; only lights had one then, 1
        /// meaning on.
        /// </summary>
        public List<int> Resettables;

        string ILevelContainerData.ContainerId => Id;
        IEnumerable<IBlockData> ILevelContainerData.Blocks => PlayerBlocks ?? Enumerable.Empty<IBlockData>();
        IEnumerable<IPlantData> ILevelContainerData.Plants => Plants ?? Enumerable.Empty<IPlantData>();

        IEnumerable<IStatefulLevelObjectData> ILevelContainerData.StatefulLevelObjects =>
            (Resettables ?? new List<int>()).Select(state => (IStatefulLevelObjectData)new StatefulLevelObjectData(lightOn: state == 1));
    }

    [Serializable]
    public class BlockDataV2 : IBlockData
    {
        public uint id;
        public Vector3 pos;
        public Quaternion rot;
        public int var;

        /// <summary>
        /// 1 when the block had given all its energy; any other value reads as false.
        /// </summary>
        public int exp;

        uint IBlockData.DatabaseId => id;
        Vector3 IBlockData.LocalPosition => pos;
        Quaternion IBlockData.LocalRotation => rot;
        int IBlockData.Variant => var;
        bool IBlockData.Expended => exp == 1;
    }

    [Serializable]
    public class PlantDataV2 : IPlantData
    {
        public uint id;
        public Vector3 pos;
        public Quaternion rot;
        public int var;
        public int energy;

        uint IPlantData.DatabaseId => id;
        Vector3 IPlantData.LocalPosition => pos;
        Quaternion IPlantData.LocalRotation => rot;
        int IPlantData.Variant => var;
        int IPlantData.Energy => energy;
        IBranchData IPlantData.BranchesAsTree() => null;
    }

    [Serializable]
    public class ItemDispenserStateV2
    {
        public int SetIndex;
        public int CurrentRepeat;
    }
}
