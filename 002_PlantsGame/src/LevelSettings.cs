/*
 * Asset holding one level's rules: when and how progress counts as complete, the thresholds and
 * delay for advancing, what is kept afterwards, starting plant energy and incubator, whether
 * blocks feed fruits or may be rotated, and free items.
 */
using Ixbelor.BackportAttributes;

using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame
{
	[CreateAssetMenu(menuName = "Ixbelor/Level Settings")]
	public class LevelSettings : ScriptableObject
	{
		public AdvanceCondition AdvanceCondition;
		public ProgressMeasure ProgressMeasure;

		[Range(0, 5)]
		[Tooltip("The required score is the ratio of plant pixels / object pixels on the screen.\n" +
		         "A score of 2 means there are twice as many plant pixels as object pixels on the screen. " +
		         "A score of .5 means that there are twice as many object pixels.")]
		public float RequiredCoverage;

		public int RequiredBranches = 6;

		/// <summary>
		/// FormerlySerializedAs lets values saved under the old field name still load into this
		/// field.
		/// </summary>
		[FormerlySerializedAs("ShowCoverageIndicator")]
		public bool ShowProgressIndicator = true;

		[FormerlySerializedAs("CompleteDelay")]
		[Tooltip("A delay (in seconds) before the level progresses, after the above conditions are met.")]
		public float AutomaticAdvanceDelay = 2f;

		/// <summary>
		/// Bit flags, so both seeds-and-blocks and incubator energy can be kept at once; read with
		/// HasFlagFast.
		/// </summary>
		public KeepThings KeepAfterCompletion;

		[Tooltip("Give this much energy to every plant when it first starts growing.")]
		public float PlantInitialEnergy = 1f;

		[Tooltip("Should blocks recharge the 'fruit energy' of a plant? If disabled: fruits will not grow.")]
		public bool BlocksGiveFruitEnergy = true;

		[Tooltip("Allow the player to rotate blocks using the block rotation gizmo (the circle)")]
		public bool AllowBlockRotation = true;

		public bool StartWithFullIncubator;

		[FormerlySerializedAs("ItemSource")]
		public ItemSource FreeItemSource = new ItemSource();

		public bool GiveItemsBeforeCollectingSeeds;

		/// <summary>
		/// True when no item source is set or it reports itself empty.
		/// </summary>
		private bool ItemSourceIsEmpty => FreeItemSource == null || FreeItemSource.IsEmpty;
	}
}
