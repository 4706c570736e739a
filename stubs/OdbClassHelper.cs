// Stand-in for part of Nolics.ORMapper.Base, the ORM, which can't be had: the helper that keeps a
// mapped object's state, provider and transaction, and its assign checks.
using System;
using System.ComponentModel;
using System.Linq;
using Nolics.ORMapper.Base.Qf;

namespace Nolics.ORMapper.Base
{
    public static class OdbClassHelper
    {
        /// <summary>A new object starts in the New state with no provider; nothing else is set up.</summary>
        public static void ContructClass(object obj)
        {
        }

        /// <summary>Refuses a change to a stored object that is in no transaction.</summary>
        public static void CheckAssign(IOdbClass obj, string property, object oldValue, object newValue)
        {
            if (obj.CurrentState != OdbObjectStates.New && obj.CurrentTransaction == null)
                throw new InvalidOperationException(obj.GetType().Name + "." + property + " can't be changed outside a transaction.");
        }

        /// <summary>Also refuses a changed key part of a stored object.</summary>
        public static void CheckCPAssign(IOdbClass obj, string property, object oldValue, object newValue)
        {
            CheckAssign(obj, property, oldValue, newValue);
            if (obj.CurrentState != OdbObjectStates.New && !Equals(oldValue, newValue))
                throw new InvalidOperationException(obj.GetType().Name + "." + property + " is part of the key of a stored object.");
        }

        public static void CheckLinkAssign<T>(IOdbClass obj, string property, LinkToValue<T> link, T value) where T : class, IOdbView, new()
        {
            CheckAssign(obj, property, link.Value, value);
        }

        /// <summary>Foreign keys are built from the link fields when asked for; none is kept to update.</summary>
        public static void UpdateFK(IOdbClass obj, Type keyType)
        {
        }

        public static void PropertyChanged(PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            if (handler != null)
                handler(sender, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>The row is read by the class itself between this and EndLoadClass.</summary>
        public static void BeginLoadClass(IOdbView obj, OdbSerializationLoad serInfo)
        {
        }

        public static IOdbView EndLoadClass(IOdbView obj, OdbSerializationLoad serInfo, ref OdbObjectStates state,
            ref Transaction transaction, ref OdbDataProvider provider, ref ObDataCache cache)
        {
            state = OdbObjectStates.Stored;
            transaction = null;
            provider = serInfo.Provider;
            cache = serInfo.Cache;
            return obj;
        }

        /// <summary>The class hands over its columns itself after this.</summary>
        public static void SaveClass(IOdbView obj, OdbSerializationSave serInfo)
        {
        }

        public static void CreateClass(IOdbClass obj, Transaction tran, OdbDataProvider provider, ObDataCache cache,
            ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
        {
            state = OdbObjectStates.New;
            objProvider = provider;
            objCache = cache;
        }

        public static void AttachProvider(IOdbView obj, OdbDataProvider provider, ObDataCache cache,
            ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
        {
            objProvider = provider;
            objCache = cache;
        }

        public static void DeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            state = OdbObjectStates.Deleted;
        }

        public static void UndeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            if (state == OdbObjectStates.Deleted)
                state = OdbObjectStates.Stored;
        }

        /// <summary>Refuses an object whose primary key is null.</summary>
        public static void VerifyClass(IOdbClass obj)
        {
            if (obj.GetPrimaryKey().IsNull)
                throw new InvalidOperationException(obj.GetType().Name + " has no primary key.");
        }

        public static void JoinTransaction(IOdbClass obj, Transaction tran, ref Transaction transaction, ref OdbObjectStates state)
        {
            transaction = tran;
        }

        public static void LeaveTransaction(IOdbClass obj, Transaction tran, bool undo, ref Transaction transaction, ref OdbObjectStates state)
        {
            transaction = null;
            if (!undo && state == OdbObjectStates.New)
                state = OdbObjectStates.Stored;
        }

        /// <summary>Reads the row of the object's primary key into a new instance, or gives null.</summary>
        public static IOdbClass LoadByPrimaryKey(this IOdbClass obj, OdbDataProvider provider, ObDataCache cache)
        {
            ObKey key = obj.GetPrimaryKey();
            if (key.IsNull)
                return null;
            return (IOdbClass)Sql.Load(obj.GetType(), provider, cache, TableMap.Of(obj.GetType()).Keys, key.Keys()).FirstOrDefault();
        }
    }
}
