// Stand-in for part of Nolics.ORMapper.Base, the ORM, which can't be had: the contracts that the
// mapped classes implement, their states, keys and serialization, and its exception.
using System;
using System.Collections.Generic;

namespace Nolics.ORMapper.Base
{
    public interface IOdbView
    {
        OdbDataProvider Provider { get; }
        ObDataCache Cache { get; }
        IOdbView LoadDSData(OdbSerializationLoad serInfo);
        void LoadedDSData(GroupLoader loader);
        void SaveDSData(OdbSerializationSave serInfo);
        void Attach(OdbDataProvider provider, ObDataCache cache);
    }

    public interface IOdbClass : IOdbView
    {
        OdbObjectStates CurrentState { get; }
        Transaction CurrentTransaction { get; }
        ObKey GetPrimaryKey();
        ObKey GetForeignKey(int index);
        ObKey GetForeignKey(Type keyType);
        void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache);
        void Delete();
        void Undelete();
        void BeginCommit();
        void Join(Transaction tran);
        void Leave(Transaction tran, bool undo);
    }

    /// <summary>Called on each object of a transaction before it commits.</summary>
    public interface IOdbEventVerify
    {
        void VerifyObject();
    }

    /// <summary>Called when a transaction deletes the object, before its own Delete.</summary>
    public interface IOdbEventDelete
    {
        void DeleteObject();
    }

    /// <summary>New until its insert commits, then Stored; Deleted after Delete.</summary>
    public enum OdbObjectStates
    {
        New,
        Stored,
        Deleted
    }

    /// <summary>The cache handed to loaded objects; this replacement keeps no objects in it.</summary>
    public class ObDataCache
    {
        private static readonly ObDataCache current = new ObDataCache();

        public static ObDataCache Current
        {
            get { return current; }
        }
    }

    /// <summary>Passed to LoadedDSData; links are resolved when read, not loaded in groups.</summary>
    public class GroupLoader
    {
    }

    public class LengthException : Exception
    {
        public LengthException(string field, int length)
            : base(field + " is longer than " + length + " characters.")
        {
        }
    }

    /// <summary>A primary or foreign key: its parts come from Keys(), a null key has none.</summary>
    public abstract class ObKey
    {
        internal readonly OdbDataProvider Provider;
        internal readonly bool IsNull;

        protected ObKey(OdbDataProvider provider)
        {
            Provider = provider;
        }

        protected ObKey(ObKey key)
        {
            Provider = key.Provider;
            IsNull = key.IsNull;
        }

        protected ObKey(OdbDataProvider provider, DBNull value)
        {
            Provider = provider;
            IsNull = true;
        }

        public abstract object[] Keys();
        protected abstract bool KeysEqual(ObKey key);
        protected abstract int KeysHash();

        protected static int AddHash(int first, int second)
        {
            return first * 31 + second;
        }

        public override bool Equals(object obj)
        {
            ObKey key = obj as ObKey;
            return key != null && key.GetType() == GetType() && key.IsNull == IsNull && (IsNull || KeysEqual(key));
        }

        public override int GetHashCode()
        {
            return IsNull ? 0 : KeysHash();
        }
    }

    /// <summary>One row as read from the database, by column.</summary>
    public class OdbSerializationLoad
    {
        internal readonly OdbDataProvider Provider;
        internal readonly ObDataCache Cache;
        private readonly Dictionary<string, object> row;

        internal OdbSerializationLoad(OdbDataProvider provider, ObDataCache cache, Dictionary<string, object> row)
        {
            Provider = provider;
            Cache = cache;
            this.row = row;
        }

        /// <summary>A column's value, null for DBNull; the original of a loaded row is the same value.</summary>
        public object GetValue(string name, bool original)
        {
            return row[name];
        }
    }

    /// <summary>An object's columns as it hands them over to be saved: current and original values.</summary>
    public class OdbSerializationSave
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal readonly Dictionary<string, object> Originals = new Dictionary<string, object>();

        public void SetValue(string name, object owner, object value, object original, Type type)
        {
            Values[name] = value;
            Originals[name] = original;
        }
    }

    /// <summary>A query's condition values, by property.</summary>
    public class OdbQuerySerialization : OdbSerializationSave
    {
    }
}
