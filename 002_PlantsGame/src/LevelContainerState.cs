/*
 * Serializable level snapshot; Resettables holds one integer per stateful object, matched to them
 * by order.
 */
using System.Collections.Generic;
using PlantsGame.Plants;

namespace PlantsGame
{
	[System.Serializable]
	public class LevelContainerState
	{
		public string Id;
		public List<Block.SerializedData> PlayerBlocks;
		public List<Plant.PlantState> Plants;
		public List<int> Resettables;
	}
}
