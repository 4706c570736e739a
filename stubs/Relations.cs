// Stand-in for part of Nolics.ORMapper.Base, the ORM, which can't be had: relations to children,
// links to a parent and query procedures, each loaded from the database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nolics.ORMapper.Base.Qf;

namespace Nolics.ORMapper.Base
{
    /// <summary>The children whose link columns (the child's LinkTo LinkFields) equal a key.</summary>
    public class Relation<T> : List<T> where T : class, IOdbView, new()
    {
        private readonly IOdbClass parent;
        private readonly LinkToAttribute link;

        public Relation(IOdbClass parent, string linkProperty, bool fLoaded)
        {
            this.parent = parent;
            link = (LinkToAttribute)Attribute.GetCustomAttribute(typeof(T).GetProperty(linkProperty), typeof(LinkToAttribute));
        }

        public void DoAutoRefresh(ObKey fk)
        {
            LoadRelation2(null, fk, null);
        }

        public void LoadRelation2(GroupLoader loader, ObKey fk, object group)
        {
            Clear();
            if (fk.IsNull || fk.Provider == null)
                return;
            TableMap map = TableMap.Of(typeof(T));
            string[] columns = link.LinkFields.Split(',').Select(field => map.ColumnOf[field.Trim()]).ToArray();
            AddRange(Sql.Load(typeof(T), fk.Provider, parent.Cache, columns, fk.Keys()).Cast<T>());
        }

        /// <summary>Every link here has Constraint None, which blocks no delete of the parent.</summary>
        public void CheckDelete(ObKey fk, string linkProperty)
        {
        }
    }

    /// <summary>A link to a parent, loaded by its key once per key.</summary>
    public struct LinkToValue<T> where T : class, IOdbView, new()
    {
        private ObKey key;
        private T value;

        public T Value
        {
            get { return value; }
        }

        public void Resolve(ObKey key, IOdbView owner)
        {
            if (key.Equals(this.key))
                return;
            // A key with no provider yet (the owner not created) loads nothing and is not kept.
            this.key = key.Provider == null ? null : key;
            value = this.key == null ? null
                : (T)Sql.Load(typeof(T), key.Provider, owner.Cache, TableMap.Of(typeof(T)).Keys, key.Keys()).FirstOrDefault();
        }

        public void ResolveNull()
        {
            Unresolve();
        }

        public void Unresolve()
        {
            key = null;
            value = null;
        }
    }

    /// <summary>A query: the rows of T's table that meet each [QueryCondition] property.</summary>
    public class QueryProcedure<T> : List<T> where T : class, IOdbView, new()
    {
        public OdbDataProvider Provider { get; set; }

        public void LoadAll()
        {
            OdbQuerySerialization serInfo = new OdbQuerySerialization();
            nn_SaveQueryData(serInfo);
            List<string> columns = new List<string>();
            List<object> values = new List<object>();
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                QueryConditionAttribute condition = (QueryConditionAttribute)Attribute.GetCustomAttribute(property, typeof(QueryConditionAttribute));
                if (condition == null || (condition.Optional && serInfo.Values[property.Name] == null))
                    continue;
                columns.Add(condition.ConditionField);
                values.Add(serInfo.Values[property.Name]);
            }
            Clear();
            AddRange(Sql.Load(typeof(T), Provider ?? OdbDataProvider.Default, ObDataCache.Current, columns.ToArray(), values.ToArray()).Cast<T>());
        }

        /// <summary>A query hands over its condition values here; this base query has none.</summary>
        protected virtual void nn_SaveQueryData(OdbQuerySerialization serInfo)
        {
        }
    }
}
