/*
 * Defines version 3 of the saved-game data as types that each work in two ways. Each one can be
 * built from the game's live interfaces to save, or filled from the file to load, and it then
 * exposes the same interfaces again. Most of the data goes to JSON through opt-in Json.NET
 * properties, but level container contents are left out of the JSON. Those contents go into a
 * tagged binary stream instead: every record is a run of one-byte field tags, each followed by its
 * payload, and a zero End tag closes the record. Nested records are read recursively. An unknown
 * tag throws, and fields that are left out keep their default values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Ixbelor.Utils;
using PlantsGame.Blocks;
using PlantsGame.Levels;
using UnityEngine;

namespace PlantsGame.Saving.V3
{
	/// <summary>
	/// Custom lighting settings as written to JSON.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class LightingPresetCustomSerializedDataV3 : ILightingPresetCustomData
	{
		[JsonProperty("sun")]
		private Color32 _sunLightColorFilter;
		[JsonProperty("fog")]
		private Color32 _fogColor;
		[JsonProperty("sky")]
		private List<Color32> _skyColors;
		[JsonProperty("sun_angle")]
		private float _sunAngle;

		[JsonConstructor]
		public LightingPresetCustomSerializedDataV3()
		{
		}

		public LightingPresetCustomSerializedDataV3(ILightingPresetCustomData data)
		{
			_sunLightColorFilter = data.SunLightColorFilter;
			_fogColor = data.FogColor;
			// Colours are stored as Color32, so each channel is kept at 8 bits and clamped to 0 to
			// 1 when it is converted.
			_skyColors = data.SkyColors.Select(c => (Color32)c).ToList();
			// The sun angle is rounded to a whole number before saving, for example 37.6 becomes
			// 38.
			_sunAngle = Mathf.Round(data.SunAngle);
		}

		public Color SunLightColorFilter => _sunLightColorFilter;

		public Color FogColor => _fogColor;

		public IEnumerable<Color> SkyColors => _skyColors.Select(color => (Color)color);

		public float SunAngle => _sunAngle;
	}

	/// <summary>
	/// Root JSON object of a save; it also serves as its own item dispenser data, which
	/// ItemDispenserData returns as this.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class SavedGameSerializedDataV3 : ISavedGameData, IItemDispenserData
	{
		[JsonProperty("level_data")]
		private LevelSerializedDataV3 _levelData;
		[JsonProperty("incubator_charge")]
		public int IncubatorCharge { get; private set; }
		[JsonProperty("clump")]
		private List<ObjectDataV3> _clumpItems;
		/// <summary>
		/// A null lighting preset is left out of the JSON, and Lighting then reads back as null.
		/// </summary>
		[JsonProperty("lighting", NullValueHandling = NullValueHandling.Ignore)]
		private LightingPresetCustomSerializedDataV3 _lighting;
		[JsonProperty("viewpoints", NullValueHandling = NullValueHandling.Ignore)]
		private List<CameraViewpointSerializedDataV3> _viewpoints;

		public SavedGameSerializedDataV3()
		{
			_levelData = new LevelSerializedDataV3();
		}

		public SavedGameSerializedDataV3(ISavedGameData gameData)
		{
			_levelData = new LevelSerializedDataV3(gameData.LevelData);
			_clumpItems = gameData.ClumpItems.Select(it => new ObjectDataV3(it)).ToList();
			if (gameData.Viewpoints != null)
				_viewpoints = gameData.Viewpoints.Select(vp => vp == null ? null : new CameraViewpointSerializedDataV3(vp)).ToList();
			IncubatorCharge = gameData.IncubatorCharge;
			BatchIndex = gameData.ItemDispenserData.BatchIndex;
			BatchRepeat = gameData.ItemDispenserData.BatchRepeat;

			if (gameData.Lighting != null)
			{
				_lighting = new LightingPresetCustomSerializedDataV3(gameData.Lighting);
			}
		}

		public IItemDispenserData ItemDispenserData => this;
		public ILevelData LevelData => _levelData;

		public IEnumerable<IClumpItemData> ClumpItems => _clumpItems;

		public IEnumerable<ICameraViewpointData> Viewpoints => _viewpoints;

		[JsonProperty("batch_index")]
		public int BatchIndex { get; private set; }
		[JsonProperty("batch_repeat")]
		public int BatchRepeat { get; private set; }

		public ILightingPresetCustomData Lighting => _lighting;

		/// <summary>
		/// The JSON holds the level id and stage index but not the containers, which are marked
		/// JsonIgnore; WriteBinary and ReadBinary carry them.
		/// </summary>
		public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}

		public void WriteBinary(BinaryWriter writer)
		{
			_levelData.Write(writer);
		}

		/// <summary>
		/// Replaces the containers of the level data held here, so it should run after any JSON
		/// load that sets _levelData.
		/// </summary>
		public void ReadBinary(BinaryReader reader)
		{
			_levelData.Read(reader);
		}
	}

	/// <summary>
	/// Level identity and stage go to JSON; container contents exist only in the binary stream.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class LevelSerializedDataV3 : ILevelData
	{
		[JsonIgnore]
		private List<LevelContainerSerializedDataV3> _containers;

		public LevelSerializedDataV3()
		{
		}

		public LevelSerializedDataV3(ILevelData data)
		{
			LevelId = data.LevelId;
			StageIndex = data.StageIndex;
			_containers = data.ContainerContents.Select(l => new LevelContainerSerializedDataV3(l)).ToList();
		}

		[JsonProperty("level_id")]
		public string LevelId { get; private set; }
		[JsonProperty("stage_index")]
		public int StageIndex { get; private set; }

		public IReadOnlyCollection<ILevelContainerData> ContainerContents => _containers;

		/// <summary>
		/// Tag values are part of the file format; renumbering them would break reading of existing
		/// saves.
		/// </summary>
		private enum Field : byte
		{
			End = 0,
			Containers
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write((byte)Field.Containers);
			// The count uses 7-bit encoding, with 7 bits per byte and the high bit marking that
			// more bytes follow: 300 is written as the two bytes 0xAC 0x02.
			writer.Write7BitEncodedInt(_containers.Count);
			foreach (var container in _containers)
				container.Write(writer);
			writer.Write((byte)Field.End);
		}

		public void Read(BinaryReader reader)
		{
			// The list starts empty, so a stream that holds only End gives a level with no
			// containers.
			_containers = new List<LevelContainerSerializedDataV3>();
			Field nextField;
			do
			{
				nextField = (Field)reader.ReadByte();
				switch (nextField)
				{
					case Field.End: break;
					case Field.Containers:
						// Reads the count that Write wrote with Write7BitEncodedInt.
						int numContainers = reader.MyRead7BitEncodedInt();
						for (int i = 0; i < numContainers; i++)
						{
							_containers.Add(new LevelContainerSerializedDataV3(reader));
						}

						break;
					default: throw new ArgumentOutOfRangeException();
				}
			} while (nextField != Field.End);
		}
	}

	/// <summary>
	/// One node in a branch tree, written in binary as a recursive record.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	internal class BranchSerializedDataV3 : IBranchData
	{
		public static void Write(IBranchData branch, BinaryWriter writer)
		{
			// A null branch is written as a lone End byte; Read turns that back into null, so null
			// children survive a round trip.
			if (branch == null)
			{
				writer.Write((byte)Field.End);
				return;
			}

			writer.Write((byte)Field.DatabaseId);
			writer.Write(branch.TemplateId);
			writer.Write((byte)Field.Rotation);
			writer.Write(branch.Rotation);
			// A node without children writes no Branches tag; on reading, _children then stays
			// null, Children is null and ChildCount is 0.
			if (branch.Children != null && branch.ChildCount > 0)
			{
				writer.Write((byte)Field.Branches);
				writer.Write7BitEncodedInt(branch.ChildCount);
				foreach (var child in branch.Children)
				{
					Write(child, writer);
				}
			}

			// This End closes the node's own record, after any child records, so a reader knows
			// where the node stops.
			writer.Write((byte) Field.End);
		}

		public static BranchSerializedDataV3 Read(BinaryReader reader)
		{
			Field nextField = (Field)reader.ReadByte();
			// An End byte as the first tag means the writer had null here.
			if (nextField == Field.End)
				return null;

			var result = new BranchSerializedDataV3();
			// Tags may come in any order; each one read overwrites that property, and the loop
			// ends at End.
			while (nextField != Field.End)
			{
				switch (nextField)
				{
					case Field.DatabaseId:
						result.TemplateId = reader.ReadUInt32();
						break;
					case Field.Rotation:
						result.Rotation = reader.ReadQuaternion();
						break;
					case Field.Branches:
						int count = reader.MyRead7BitEncodedInt();
						result._children = new List<BranchSerializedDataV3>();
						for (int i = 0; i < count; i++)
						{
							result._children.Add(Read(reader));
						}

						break;
					default: throw new ArgumentOutOfRangeException();
				}

				nextField = (Field)reader.ReadByte();
			}

			return result;
		}

		/// <summary>
		/// The numbers 1, 4 and 9 match the matching tags in ObjectDataV3's Field enum.
		/// </summary>
		private enum Field : byte
		{
			End = 0,
			DatabaseId = 1,
			Rotation = 4,
			Branches = 9,
		}

		private List<BranchSerializedDataV3> _children;
		/// <summary>
		/// Address is neither written nor read by the binary format, so it stays 0 after a binary
		/// load.
		/// </summary>
		[JsonProperty("a", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public uint Address { get; private set; }

		[JsonProperty("id", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public uint TemplateId { get; private set; }

		[JsonProperty("r", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public Quaternion Rotation { get; private set; }

		[JsonProperty("c", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public IReadOnlyList<IBranchData> Children => _children;

		public int ChildCount => _children?.Count ?? 0;
	}

	/// <summary>
	/// One record type shared by blocks, plants, clump items and stateful level objects; each
	/// constructor fills only the fields that matter for its source, and the rest keep default
	/// values.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class ObjectDataV3 : IBlockData, IClumpItemData, IPlantData, IStatefulLevelObjectData
	{
		[JsonProperty("id", DefaultValueHandling = DefaultValueHandling.Ignore)]
		private readonly uint _databaseId;

		[JsonProperty("oid", DefaultValueHandling = DefaultValueHandling.Ignore)]
		private readonly uint _objectId;

		[JsonProperty("pos", NullValueHandling = NullValueHandling.Ignore)]
		private readonly Vector3? _position;

		[JsonProperty("rot", NullValueHandling = NullValueHandling.Ignore)]
		private readonly Quaternion? _rotation;

		[JsonProperty("var", DefaultValueHandling = DefaultValueHandling.Ignore)]
		private readonly int _variant;

		[JsonProperty("exp", DefaultValueHandling = DefaultValueHandling.Ignore)]
		private readonly bool _expended;

		[JsonProperty("nrg", DefaultValueHandling = DefaultValueHandling.Ignore)]
		private readonly int _energy;

		[JsonProperty("branches", NullValueHandling = NullValueHandling.Ignore)]
		private IBranchData _branches;

		[JsonProperty("light_on", DefaultValueHandling = DefaultValueHandling.Ignore)]
		private readonly bool _lightOn;

		[JsonProperty("seed_container_state", DefaultValueHandling = DefaultValueHandling.Ignore)]
		private readonly byte _seedContainerState;


		[JsonConstructor]
		public ObjectDataV3()
		{
		}

		public ObjectDataV3(IBlockData block)
		{
			_databaseId = block.DatabaseId;
			_position = block.LocalPosition;
			_rotation = block.LocalRotation;
			_variant = block.Variant;
			_expended = block.Expended;
		}

		public ObjectDataV3(IPlantData plant)
		{
			_databaseId = plant.DatabaseId;
			_position = plant.LocalPosition;
			_rotation = plant.LocalRotation;
			_variant = plant.Variant;
			_energy = plant.Energy;
			_branches = plant.BranchesAsTree();
		}

		/// <summary>
		/// Clump items carry no position or rotation, so LocalPosition and LocalRotation must not
		/// be read on such a record, because reading Value of an empty nullable throws
		/// InvalidOperationException.
		/// </summary>
		public ObjectDataV3(IClumpItemData clumpItem)
		{
			_databaseId = clumpItem.DatabaseId;
			_variant = clumpItem.Variant;
			_expended = clumpItem.Expended;
			_energy = clumpItem.Energy;
		}

        /// <summary>
        /// Only id and state are kept; position, rotation and database id stay unset.
        /// </summary>
        public ObjectDataV3(IStatefulLevelObjectData sceneObjectWithStateData)
        {
			_objectId = sceneObjectWithStateData.ObjectId;
            _lightOn = sceneObjectWithStateData.LightOn;
			_seedContainerState = (byte)sceneObjectWithStateData.SeedContainerState;
		}


		private enum Field : byte
		{
			End = 0,
			DatabaseId = 1,
			ObjectId = 2,
			Position = 3,
			Rotation = 4,
			/// <summary>
			/// Scale is accepted when reading but carries no payload and is never written.
			/// </summary>
			Scale = 5,
			Variant = 6,
			Energy = 7,
			Expended = 8,
			Branches = 9,
			LightOn = 10,
			SeedContainerState = 11,
		}

		public ObjectDataV3(BinaryReader reader)
		{
			Field nextField;
			do
			{
				nextField = (Field)reader.ReadByte();
				switch (nextField)
				{
					case Field.DatabaseId:
						_databaseId = reader.ReadUInt32();
						break;
					case Field.ObjectId:
						_objectId = reader.ReadUInt32();
						break;
					case Field.Position:
						_position = reader.ReadVector3();
						break;
					case Field.Rotation:
						_rotation = reader.ReadQuaternion();
						break;
					case Field.Variant:
						_variant = reader.MyRead7BitEncodedInt();
						break;
					case Field.Energy:
						_energy = reader.MyRead7BitEncodedInt();
						break;
					// Expended and LightOn are presence flags: the tag itself means true and has
					// no payload.
					case Field.Expended:
						_expended = true;
						break;
					case Field.Branches:
						_branches = BranchSerializedDataV3.Read(reader);
						break;
					case Field.LightOn:
						_lightOn = true;
						break;
					case Field.SeedContainerState:
						_seedContainerState = reader.ReadByte();
						break;
					case Field.End:
					// Scale reads no bytes and is ignored, and End ends the loop.
					case Field.Scale:
						break;
					default:
						// Any other tag byte ends the read with an exception instead of skipping
						// it, because its payload length is unknown.
						throw new ArgumentOutOfRangeException($"Unknown Field: {nextField}");
				}
			} while (nextField != Field.End);
		}

		public uint DatabaseId => _databaseId;
		public uint ObjectId => _objectId;

		/// <summary>
		/// Throws when no position was set, for example on records built from clump items or
		/// stateful objects.
		/// </summary>
		public Vector3 LocalPosition => _position.Value;

		public Quaternion LocalRotation => _rotation.Value;

		public int Variant => _variant;

		public bool Expended => _expended;

		public int Energy => _energy;

		/// <summary>
		/// Always returns null; only the tree form from BranchesAsTree is kept.
		/// </summary>
		public IEnumerable<IBranchData> BranchesAsListWithAddresses()
		{
			return null;
		}

		public IBranchData BranchesAsTree()
		{
			return _branches;
		}

		public bool LightOn => _lightOn;

		public SeedContainerState SeedContainerState => (SeedContainerState)_seedContainerState;

		/// <summary>
		/// Fields that hold their default value are left out, and the reader leaves them at the
		/// same defaults, so the round trip gives the same result. For example, a block with
		/// variant 0 and energy 5 writes a DatabaseId tag, its Position and Rotation tags, an
		/// Energy tag with 5, and then End.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			if (DatabaseId != 0)
			{
				writer.Write((byte)Field.DatabaseId);
				writer.Write(DatabaseId);
			}

			if (ObjectId != 0)
			{
				writer.Write((byte)Field.ObjectId);
				writer.Write(ObjectId);
			}

			if (_position.HasValue)
			{
				writer.Write((byte)Field.Position);
				writer.Write(_position.Value);
			}

			if (_rotation.HasValue)
			{
				writer.Write((byte)Field.Rotation);
				writer.Write(_rotation.Value);
			}

			if (_variant != 0)
			{
				writer.Write((byte)Field.Variant);
				writer.Write7BitEncodedInt(_variant);
			}

			if (_energy != 0)
			{
				writer.Write((byte)Field.Energy);
				writer.Write7BitEncodedInt(_energy);
			}

			if (_expended)
			{
				writer.Write((byte)Field.Expended);
			}

			if (_branches != null)
			{
				writer.Write((byte)Field.Branches);
				// The Branches tag is followed by a complete branch record, which ends with its
				// own End byte.
				BranchSerializedDataV3.Write(_branches, writer);
			}

			if (_lightOn)
			{
				writer.Write((byte)Field.LightOn);
			}

			// The state is written as one raw byte, and state 0 is left out.
			if (_seedContainerState != 0)
			{
				writer.Write((byte)Field.SeedContainerState);
				writer.Write(_seedContainerState);
			}

			writer.Write((byte)Field.End);
		}
	}

	/// <summary>
	/// Groups the blocks, plants and scene objects of one level container for binary storage.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class LevelContainerSerializedDataV3 : ILevelContainerData
	{
		[JsonProperty("blocks", NullValueHandling = NullValueHandling.Ignore)]
		private ObjectDataV3[] _blocks;

		[JsonProperty("plants", NullValueHandling = NullValueHandling.Ignore)]
		private ObjectDataV3[] _plants;

		[JsonProperty("scene_objects", NullValueHandling = NullValueHandling.Ignore)]
		private ObjectDataV3[] _sceneObjects;


		public LevelContainerSerializedDataV3(ILevelContainerData levelContainerData)
		{
			ContainerId = levelContainerData.ContainerId;
			_blocks = levelContainerData.Blocks.Select<IBlockData, ObjectDataV3>((d) => new ObjectDataV3(d)).ToArray();
			_plants = levelContainerData.Plants.Select<IPlantData, ObjectDataV3>((d) => new ObjectDataV3(d)).ToArray();
			_sceneObjects = levelContainerData.StatefulLevelObjects.Select<IStatefulLevelObjectData, ObjectDataV3>((d) => new ObjectDataV3(d)).ToArray();
		}

		public LevelContainerSerializedDataV3(BinaryReader reader)
		{
			Read(reader);
		}


		[JsonProperty("container_id")]
		public string ContainerId { get; private set; }

		/// <summary>
		/// Arrays never read from the stream stay null, so these properties return empty sequences
		/// instead.
		/// </summary>
		public IEnumerable<IBlockData> Blocks => _blocks ?? Enumerable.Empty<IBlockData>();
		public IEnumerable<IPlantData> Plants => _plants ?? Enumerable.Empty<IPlantData>();
		public IEnumerable<IStatefulLevelObjectData> StatefulLevelObjects => _sceneObjects ?? Enumerable.Empty<IStatefulLevelObjectData>();

		private enum Field : byte
		{
			End = 0,
			ContainerId,
			Blocks,
			Plants,
			SceneObjects
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write((byte)Field.ContainerId);
			// ContainerId is always written; BinaryWriter.Write(string) writes a length prefix and
			// throws on null.
			writer.Write(ContainerId);
			WriteObjects(writer, Field.Blocks, _blocks);
			WriteObjects(writer, Field.Plants, _plants);
			WriteObjects(writer, Field.SceneObjects, _sceneObjects);
			writer.Write((byte) Field.End);
		}

		private void Read(BinaryReader reader)
		{
			Field nextField;
			do
			{
				nextField = (Field)reader.ReadByte();
				switch (nextField)
				{
					case Field.ContainerId:
						ContainerId = reader.ReadString();
						break;
					case Field.Blocks:
						_blocks = ReadObjects(reader);
						break;
					case Field.Plants:
						_plants = ReadObjects(reader);
						break;
					case Field.SceneObjects:
						_sceneObjects = ReadObjects(reader);
						break;
					// An unknown tag throws; End falls through to the loop condition.
					default:
						throw new ArgumentOutOfRangeException();
					case Field.End:
						break;
				}
			} while (nextField != Field.End);
		}

		private static void WriteObjects(BinaryWriter writer, Field objectTypeField, ObjectDataV3[] objects)
		{
			// Null and empty arrays both write nothing, so an empty group reads back as null and
			// is exposed as an empty sequence.
			if (objects == null || objects.Length == 0)
				return;

			writer.Write((byte)objectTypeField);
			writer.Write7BitEncodedInt(objects.Length);
			foreach (var obj in objects)
				obj.Write(writer);
		}

		private static ObjectDataV3[] ReadObjects(BinaryReader reader)
		{
			// The count comes first, so the array can be sized before each object record is read.
			int count = reader.MyRead7BitEncodedInt();
			var result = new ObjectDataV3[count];
			for (int i = 0; i < count; i++)
			{
				result[i] = new ObjectDataV3(reader);
			}

			return result;
		}
	}

	/// <summary>
	/// A saved camera position, rotation and field of view, stored only in JSON.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CameraViewpointSerializedDataV3 : ICameraViewpointData
	{
		[JsonProperty("pos")]
		private Vector3 _position;
		[JsonProperty("rot")]
		private Quaternion _rotation;
		[JsonProperty("fov")]
		private float _fieldOfView;

		[JsonConstructor]
		public CameraViewpointSerializedDataV3()
		{
		}

		public CameraViewpointSerializedDataV3(ICameraViewpointData data)
		{
			_position = data.Position;
			_rotation = data.Rotation;
			_fieldOfView = data.FieldOfView;
		}

		public Vector3 Position => _position;
		public Quaternion Rotation => _rotation;
		public float FieldOfView => _fieldOfView;
	}
}
