/*
 * Identifies a level by its chapter and level id, comparing and hashing on those two fields, and
 * lazily builds a "chapter / level" label for display.
 */
using System;

using UnityEngine;

namespace PlantsGame
{
	[Serializable]
	public struct LevelPointer : IEquatable<LevelPointer>
	{
		[SerializeField]
		private ChapterInfo _chapter;

		[SerializeField]
		private string _levelId;

		/// <summary>
		/// Not serialized, so the label is rebuilt on first read after loading.
		/// </summary>
		private string _displayName;

		public ChapterInfo Chapter => _chapter;

		public string LevelId => _levelId;

		public string DisplayName
		{
			get
			{
				if (_displayName == null)
				{
					_displayName = ToString();
				}

				return _displayName;
			}
		}

		public LevelPointer(ChapterInfo chapter, string levelId)
		{
			_chapter = chapter;
			_levelId = levelId;
			_displayName = null;
		}

		public bool Equals(LevelPointer other)
		{
			return Equals(_chapter, other._chapter) && _levelId == other._levelId;
		}

		public override bool Equals(object obj)
		{
			return obj is LevelPointer other && Equals(other);
		}

		public override int GetHashCode()
		{
			// Multiplying by 397 before XOR spreads the chapter hash; a chapter failing its bool
			// test, or a null id, contributes 0.
			return ((Chapter ? Chapter.GetHashCode() : 0)
				* 397)
				^ (LevelId != null ? LevelId.GetHashCode() : 0);
		}

		public override string ToString()
		{
			// Falls back to the raw level id when the chapter does not list the level.
			if (_chapter.TryFindLevel(_levelId, out var level))
			{
				return $"{_chapter.DisplayName} / {level.Name}";
			}
			else
			{
				return $"{_chapter.DisplayName} / {_levelId}";
			}
		}
	}
}
