// Stand-in for part of Nolics.ORMapper.Base, the ORM, which can't be had: the transaction that
// gathers objects and writes them in one database transaction.
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using Nolics.ORMapper.Base.Qf;

namespace Nolics.ORMapper.Base
{
    public class Transaction
    {
        private readonly List<IOdbClass> objects = new List<IOdbClass>();

        public void Create(IOdbClass obj, OdbDataProvider provider)
        {
            obj.Create(this, provider, ObDataCache.Current);
            Join(obj);
        }

        public void Join(IOdbClass obj)
        {
            if (!objects.Contains(obj))
                objects.Add(obj);
            obj.Join(this);
        }

        public void Delete(IOdbClass obj)
        {
            Join(obj);
            IOdbEventDelete handler = obj as IOdbEventDelete;
            if (handler != null)
                handler.DeleteObject();
            obj.Delete();
        }

        /// <summary>Verifies every object, those that verifying adds included, then writes them all in
        /// one database transaction. On any error nothing is written, the objects leave with their
        /// changes undone and the error goes on.</summary>
        public void Commit()
        {
            try
            {
                for (int i = 0; i < objects.Count; i++)
                {
                    IOdbEventVerify verify = objects[i] as IOdbEventVerify;
                    if (verify != null)
                        verify.VerifyObject();
                    objects[i].BeginCommit();
                }
                if (objects.Count > 0)
                    using (SqliteConnection connection = objects[0].Provider.Open())
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    {
                        foreach (IOdbClass obj in objects)
                            Sql.Save(connection, obj);
                        transaction.Commit();
                    }
            }
            catch
            {
                Leave(true);
                throw;
            }
            Leave(false);
        }

        private void Leave(bool undo)
        {
            foreach (IOdbClass obj in objects)
            {
                if (undo && obj.CurrentState == OdbObjectStates.Deleted)
                    obj.Undelete();
                obj.Leave(this, undo);
            }
            objects.Clear();
        }
    }
}
