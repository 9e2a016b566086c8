/*
 * A ScriptableObject asset that describes one level: its title, id, owning chapter, position in
 * that chapter, first-stage bounds and the levels it links to. Init sets the chapter and id, then
 * Set fills in the title, index and bounds and renames the asset. Init must run before Set,
 * because the name is built from the chapter's Index. The two generated names are cached only
 * while the application is playing; in the editor they are rebuilt on every read.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PlantsGame.Levels {
    public class LevelInfo : ScriptableObject {
        [SerializeField] string _title;
        [SerializeField] string _id;
        [SerializeField] ChapterInfo _chapter;
        [SerializeField] int _indexInChapter;
        [SerializeField] Bounds _firstStageBounds;
        [SerializeField] List<LevelInfo> _connectsTo;

        string _internalName;
        string _displayCode;

        public string Title => _title;
        public string Id => _id;
        public ChapterInfo Chapter => _chapter;
        public Bounds FirstStageBounds => _firstStageBounds;
        public IReadOnlyList<LevelInfo> ConnectsTo => _connectsTo;

        /// <summary>[1001, 1002, ..., 2001, 2002, ...]</summary>
        public int IndexCode => 1000 * (_chapter.Index + 1) + _indexInChapter + 1;

        public int IndexInChapter => _indexInChapter;

        /// <summary>For the Unity Editor. Do not use for something like UI, this can change.</summary>
        public string InternalName {
            get {
                // Outside play mode the cache is skipped, so edits to the title, index or chapter
                // show up at once. For example, chapter Index 0, level index 2 and a title give
                // "1-3 " followed by the title.
                if (!string.IsNullOrEmpty(_internalName) && Application.isPlaying) {
                    return _internalName;
                }

                return _internalName = $"{_chapter.Index + 1}-{_indexInChapter + 1} {_title}";
            }
        }

        public string DisplayCode {
            get {
                if (!string.IsNullOrEmpty(_displayCode) && Application.isPlaying) {
                    return _displayCode;
                }
                
                // Both indexes are zero-based and shown one-based, so chapter Index 1 and level
                // index 4 give "2-5".
                return _displayCode = $"{_chapter.Index + 1}-{_indexInChapter + 1}";
            }
        }

        public void Init(ChapterInfo chapter, string id) {
            _chapter = chapter;
            _id = id;
        }

        public void Set(string title, int indexInChapter, Bounds firstStageBounds) {
            _title = title;
            _indexInChapter = indexInChapter;
            _firstStageBounds = firstStageBounds;

            // Renames the asset from the new values, so this relies on Init having set _chapter.
            name = InternalName;
        }

        public LevelPointer GetPointer() {
            return new LevelPointer(_id);
        }

        public void SetConnections(IEnumerable<LevelInfo> connections) {
            // ToList copies the sequence, so later changes to the caller's collection do not reach
            // this list.
            _connectsTo = connections.ToList();
        }
    }
}
