// Stand-in for Unity Localization's LocalizedString (UnityEngine.Localization): a table/entry reference looked up in the string tables from data.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    /// <summary>
    /// Serialized as {"m_TableReference": {"m_TableCollectionName": "UI"}, "m_TableEntryReference": {"m_Key": "Rebind"}}.
    /// </summary>
    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        [SerializeField] private TableReference m_TableReference;
        [SerializeField] private TableEntryReference m_TableEntryReference;
        [NonSerialized] private List<ChangeHandler> m_Handlers;

        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            m_TableReference = tableReference;
            m_TableEntryReference = entryReference;
        }

        public TableReference TableReference
        {
            get => m_TableReference;
            set => m_TableReference = value;
        }

        public TableEntryReference TableEntryReference
        {
            get => m_TableEntryReference;
            set => m_TableEntryReference = value;
        }

        public bool IsEmpty => m_TableReference.IsEmpty || m_TableEntryReference.IsEmpty;

        /// <summary>Used for formatting when GetLocalizedString is given no arguments.</summary>
        public IList<object> Arguments { get; set; }

        /// <summary>A handler is called with the text when added, and again on a locale change or RefreshString.</summary>
        public event ChangeHandler StringChanged
        {
            add
            {
                (m_Handlers ??= new List<ChangeHandler>()).Add(value);
                LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
                LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                // Called at once with the current text. In Unity Localization this call comes once
                // the table has loaded, which can be after add returns.
                value(GetLocalizedString());
            }
            remove
            {
                m_Handlers?.Remove(value);
                if (m_Handlers == null || m_Handlers.Count == 0) LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            }
        }

        public string GetLocalizedString() => GetLocalizedString(Arguments?.ToArray());

        public string GetLocalizedString(params object[] arguments)
        {
            return LocalizationSettings.GetString(m_TableReference.TableCollectionName, m_TableEntryReference.Key, arguments);
        }

        /// <summary>
        /// Complete at once. Unity Localization can return a handle that is still loading the
        /// table.
        /// </summary>
        public AsyncOperationHandle<string> GetLocalizedStringAsync() => new AsyncOperationHandle<string>(GetLocalizedString());

        public void RefreshString()
        {
            string text = GetLocalizedString();
            foreach (var handler in m_Handlers?.ToArray() ?? Array.Empty<ChangeHandler>()) handler(text);
        }

        private void OnLocaleChanged(Locale locale) => RefreshString();

        public override string ToString() => $"{m_TableReference}/{m_TableEntryReference}";
    }

    /// <summary>Names a metadata type in the editor; nothing to do here.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        [SerializeField] private string m_TableCollectionName;

        public string TableCollectionName => m_TableCollectionName;
        internal bool IsEmpty => string.IsNullOrEmpty(m_TableCollectionName);

        /// <summary>
        /// Any string is taken as a collection name. Unity Localization reads a "GUID:"-prefixed
        /// string as a table GUID instead.
        /// </summary>
        public static implicit operator TableReference(string name) => new TableReference { m_TableCollectionName = name };
        public override string ToString() => m_TableCollectionName;
    }

    [Serializable]
    public struct TableEntryReference
    {
        [SerializeField] private string m_Key;

        public string Key => m_Key;
        internal bool IsEmpty => string.IsNullOrEmpty(m_Key);

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };
        public override string ToString() => m_Key;
    }
}

namespace UnityEngine.Localization.Metadata
{
    public interface IMetadata
    {
    }

    public enum EntryOverrideType
    {
        None,
        Table,
        Entry,
        TableAndEntry
    }

    /// <summary>Only the type: entry metadata is not read from the tables here.</summary>
    public interface IEntryOverride : IMetadata
    {
        EntryOverrideType GetOverride(out TableReference tableReference, out TableEntryReference tableEntryReference);
    }

    [Flags]
    public enum MetadataType
    {
        Locale = 1,
        SharedTableData = 2,
        StringTable = 4,
        AssetTable = 8,
        StringTableEntry = 16,
        AssetTableEntry = 32,
        SharedStringTableEntry = 64,
        SharedAssetTableEntry = 128,
        LocalizationSettings = 256,
        All = 511
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MetadataAttribute : Attribute
    {
        public MetadataType AllowedTypes { get; set; } = MetadataType.All;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>An operation that is already done: Completed handlers run as they are added.</summary>
    public struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(TObject result)
        {
            Result = result;
        }

        public TObject Result { get; }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => value(this);
            // Removing does nothing, because a handler is never kept: it runs once, at the moment
            // it is added. In Addressables, a handle that is not yet done keeps its handlers until
            // it completes.
            remove { }
        }
    }
}
