/*
 * Maps one row of table sf_Search_Variables, stored under class name SearchVariable, to a string
 * Value identified by the pair Application and Name. Each column is kept as a current copy and an
 * original copy. Loading fills both copies, saving passes both, and leaving a transaction either
 * commits current into original or restores original into current. Lifecycle state, provider,
 * cache and transaction are held in fields that OdbClassHelper updates through ref parameters.
 * There are no links or foreign keys. The nested PrimaryKey gives the key pair value equality and
 * hashing.
 */
namespace Telerik.Search.Data
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using Nolics.ORMapper.Base;

    /// <summary>
    /// This object represents the properties and methods of a SearchVariable.
    /// </summary>
    [NObject(ClassName = "SearchVariable",TableName="sf_Search_Variables")]
    [DataSource]
    public class Variable: IOdbClass, IOdbView, INotifyPropertyChanged
    {
        /// <summary>
        /// In the shown code these fields are written only by OdbClassHelper calls that take them
        /// by ref. The explicit interface properties expose them read-only.
        /// </summary>
        private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;


        /// <summary>
        /// NewClass Constructor
        /// </summary>
		public Variable() 
		{
			// Registers the new instance with the helper before any property is assigned.
			OdbClassHelper.ContructClass(this);
        }


		OdbDataProvider IOdbView.Provider { get { return nn_provider; } }
		ObDataCache IOdbView.Cache { get { return nn_cache; } }
		OdbObjectStates IOdbClass.CurrentState { get { return nn_state; } }
		Transaction IOdbClass.CurrentTransaction { get { return nn_transaction; } }		
		
		/// <summary>
		/// Each _fld__ field is paired with an _org__ field that holds the last loaded or committed
		/// value. Undo and commit copy between the two.
		/// </summary>
		private string _fld__Application;
		private string _org__Application;
		/// <summary>
		/// [ Property ]<br/>
		/// Gets or sets Application
		/// </summary>
		[StringValue(Length=50)][NControlProperty(NControlPropertyTypes.PrimaryKey)]
		public virtual string Application
		{
			get { return _fld__Application; }
			set 
			{
				// The check sees the old and new value before the write, so a throwing check
				// leaves the field unchanged.
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application"); 
			}
		}

		private string _fld__Name;
		private string _org__Name;
		/// <summary>
		/// [ Property ] [ Necessary ]<br/>
		/// Gets or sets Name
		/// </summary>
		[StringValue(Length=50)][NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=1)]
		public virtual string Name
		{
			get { return _fld__Name; }
			set 
			{
				// Name is the second key part and uses the same check as Application.
				OdbClassHelper.CheckCPAssign(this, "Name", _fld__Name, value);
				_fld__Name = value;
				FirePropertyChanged("Name"); 
			}
		}

		private string _fld__Value;
		private string _org__Value;
		/// <summary>
		/// [ Property ]<br/>
		/// Gets or sets Value
		/// </summary>
		[StringValue(Length=256)]
		public virtual string Value
		{
			get { return _fld__Value; }
			set 
			{
				// Value is not part of the key, so it uses CheckAssign. Its 256-character limit is
				// enforced only at commit.
				OdbClassHelper.CheckAssign(this, "Value", _fld__Value, value);
				_fld__Value = value;
				FirePropertyChanged("Value"); 
			}
		}




		/// <summary>
		/// Event holding the PropertyChanged event implementation.
		/// </summary>
        private PropertyChangedEventHandler nn_Event;

        /// <summary>
        /// [ Event ]<br/>
        /// Implements INotifyPropertyChanged interface.
        /// </summary>
        /// <example>
        /// <code>[VB.NET]<![CDATA[Public Sub ObjectPropertyChanged(ByVal sender As Object, ByVal e As System.ComponentModel.PropertyChangedEventArgs) Handles obj.PropertyChanged
        /// If (e.PropertyName = "MyProperty") Then
        ///		'//handle the event
        /// End If
        /// End Sub]]></code>
        /// <code>[C#]<![CDATA[public void ObjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        /// {
        ///		if (e.PropertyName == "MyProperty")
        ///		{
        ///			//handle the event.
        ///		}
        /// }]]></code>
        /// </example>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized on these instance accessors locks the object during subscribe and
            // unsubscribe.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                nn_Event += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                nn_Event -= value;
            }
        }

        /// <summary>
        /// [ Method ]<br/>
        /// Allows a descendant of this class to fire <see cref="PropertyChanged"/>.
        /// </summary>
        public virtual void FirePropertyChanged(string propertyName)
        {
            OdbClassHelper.PropertyChanged(nn_Event, this, propertyName);
        }

		#region Nolics System Variables



		ObKey IOdbClass.GetPrimaryKey()
		{
			// Either part missing gives the DBNull key.
			if (_fld__Application == null || _fld__Name == null)
				return new PrimaryKey(nn_provider, DBNull.Value);

			return new PrimaryKey(
				nn_provider, 
				_fld__Application
				,_fld__Name
				);
		}

		IOdbView IOdbView.LoadDSData(Nolics.ORMapper.Base.OdbSerializationLoad serInfo)
		{
            // Begin, read fields, end; the end step updates the state fields by ref and returns
            // the view.
            OdbClassHelper.BeginLoadClass(this, serInfo);
            nn_LoadDSData(serInfo);
            return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, 
                ref nn_provider, ref nn_cache);
 		}

		/// <summary>
		/// Load from SerInfo all attributes in this group
		/// </summary>
		protected virtual void nn_LoadDSData(Nolics.ORMapper.Base.OdbSerializationLoad serInfo)
		{
            // The false flag reads the current value and the true flag reads the original value.
            // Column names match the property names.
            _fld__Application = (string)serInfo.GetValue("Application", false);
            _org__Application = (string)serInfo.GetValue("Application", true);
            _fld__Name = (string)serInfo.GetValue("Name", false);
            _org__Name = (string)serInfo.GetValue("Name", true);
            _fld__Value = (string)serInfo.GetValue("Value", false);
            _org__Value = (string)serInfo.GetValue("Value", true);
		}
		/// <summary>
		/// There are no links to rehook, so the default hook does nothing.
		/// </summary>
		void IOdbView.LoadedDSData(Nolics.ORMapper.Base.GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}
		/// <summary>
		/// Rehook things.
		/// </summary>
		protected virtual void nn_LoadedDSData(Nolics.ORMapper.Base.GroupLoader loader)
		{
		}

		void IOdbView.SaveDSData(Nolics.ORMapper.Base.OdbSerializationSave serInfo)
		{
			// Class-level save first, then each column with its current and original values.
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}
		/// <summary>
		/// save this group to SerInfo
		/// </summary>
		protected virtual void nn_SaveDSData(Nolics.ORMapper.Base.OdbSerializationSave serInfo)
		{
			serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
			serInfo.SetValue("Name", this, _fld__Name, _org__Name, typeof(string));
			serInfo.SetValue("Value", this, _fld__Value, _org__Value, typeof(string));
		}
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
            // Makes the creation values the baseline that a later undo returns to.
            nn_committed();
            OdbClassHelper.CreateClass(this, tran, provider, cache, 
                ref nn_state, ref nn_provider, ref nn_cache);
		}

		void IOdbClass.Undelete()
		{
            OdbClassHelper.UndeleteClass(this, ref nn_state);
        }

		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache, 
                ref nn_state, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Delete the transient object by marking as deleted.  Actual deletion occurs when the object is committed.
		/// </summary>
		public virtual void Delete()
		{
			// Subclass hook runs before the object is marked deleted.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state); 
		}
		protected virtual void nn_DeleteObject()
		{
		}



		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this); 
			nn_verifyData();
		}
		/// <summary>
		/// check property values for range or format errors before commit
		/// </summary>
		protected virtual void nn_verifyData()
		{
			// For example, a 257-character Value throws LengthException("Value", 256), a
			// 51-character Name throws with limit 50, and null values pass.
			if (Application != null && Application.Length > 50)
				throw new LengthException("Application", 50);
			if (Name != null && Name.Length > 50)
				throw new LengthException("Name", 50);
			if (Value != null && Value.Length > 256)
				throw new LengthException("Value", 256);
		}


		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			// Undo restores the originals; commit turns the current values into the new baseline.
			if (undo) nn_undo(); else nn_committed();
 		}
		protected virtual void nn_undo()
		{ 
			_fld__Application = _org__Application;
			_fld__Name = _org__Name;
			_fld__Value = _org__Value;
		}
		protected virtual void nn_committed()
		{ 
			_org__Application = _fld__Application;
			_org__Name = _fld__Name;
			_org__Value = _fld__Value;
		}
		
		ObKey IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey(index);
		}
		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return nn_GetForeignKey(keyType);
		}
		/// <summary>
		/// The class has no foreign keys, so both lookups return null.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			return null;
		}
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			return null;
		}
 

		#endregion

		#region Primary Key
		/// <summary>
		/// Value key for a variable, built from the pair (Application, Name).
		/// </summary>
		public class PrimaryKey : ObKey
		{
			public PrimaryKey(OdbDataProvider provider,string p__Application,string p__Name)
				:base(provider)
			{
				this.f__Application = p__Application;
				this.f__Name = p__Name;
			}

			/// <summary>
			/// Reads position 0 as Application and position 1 as Name, the order that Keys()
			/// writes.
			/// </summary>
			public PrimaryKey(ObKey key)
				:base(key)
			{
				object[] kv = key.Keys();
				this.f__Application = (string)kv[0];
				this.f__Name = (string)kv[1];
			}

			public PrimaryKey(OdbDataProvider provider, DBNull _null):base(provider,_null)
			{
			}

			private string f__Application;
			private string f__Name;

			protected override bool KeysEqual(ObKey key)
			{
				// Ordinal, case-sensitive comparison of both parts. The argument is cast to
				// PrimaryKey.
				return this.f__Application == ((PrimaryKey)key).f__Application && 
					this.f__Name == ((PrimaryKey)key).f__Name;
			}
		
			protected override int KeysHash()
			{
				// Combines the Application and Name hashes with AddHash.
				return AddHash(this.f__Application.GetHashCode(), this.f__Name.GetHashCode());
			}
		
			public override object[] Keys()
			{
				object[] keys = new object[2];
                keys[0] = this.f__Application;
                keys[1] = this.f__Name;
				return keys;
			}
 
		}
		#endregion
	}
}
