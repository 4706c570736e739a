/*
 * Maps one row of table sf_Search_ClientSettings to an object identified by Application, ParentID
 * and Key, which holds a string Value and a Parent link to the IndexingClientInfo whose key is
 * (Application, ParentID). Each mapped column is kept twice, as a current copy and an original
 * copy. Loading fills both copies and saving passes both. Leaving a transaction either copies
 * current into original (commit) or copies original back into current (undo). Lifecycle state,
 * provider, cache and transaction live in fields that OdbClassHelper updates through ref
 * parameters. The nested PrimaryKey and FK__Parent classes give those key tuples value equality
 * and hashing.
 */
namespace Telerik.Search.Data
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using Nolics.ORMapper.Base;

    /// <summary>
    /// This object represents the properties and methods of a Client Setting.
    /// </summary>
    [NObject(TableName="sf_Search_ClientSettings")]
    [DataSource]
    public class ClientSetting: IOdbClass, IOdbView, INotifyPropertyChanged
    {
        /// <summary>
        /// In the shown code these four fields are written only by the OdbClassHelper calls that
        /// take them by ref: create, attach, end of load, join, leave, delete and undelete. The
        /// explicit interface properties below expose them read-only.
        /// </summary>
        private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;


        /// <summary>
        /// NewClass Constructor
        /// </summary>
		public ClientSetting() 
		{
			// The new instance goes to the helper before any property is set, so later property
			// checks see whatever setup it performed.
			OdbClassHelper.ContructClass(this);
        }


		OdbDataProvider IOdbView.Provider { get { return nn_provider; } }
		ObDataCache IOdbView.Cache { get { return nn_cache; } }
		OdbObjectStates IOdbClass.CurrentState { get { return nn_state; } }
		Transaction IOdbClass.CurrentTransaction { get { return nn_transaction; } }		
		
		/// <summary>
		/// The _fld__ fields hold the current value and the _org__ fields hold the value as last
		/// loaded or committed. nn_undo and nn_committed copy between the two sets.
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
				// The check runs before the field is overwritten and is given both the old and the
				// new value, so if it throws the object is left unchanged.
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
				// Application and ParentID are also the link key, so changing either one discards
				// the cached Parent and refreshes the FK__Parent entry. Key is not part of the
				// link and skips this step.
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent)); 
			}
		}

		private Guid _fld__ParentID;
		private Guid _org__ParentID;
		/// <summary>
		/// [ Property ]<br/>
		/// Gets or sets ParentID
		/// </summary>
		[GuidValue][NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=1)]
		public virtual Guid ParentID
		{
			get { return _fld__ParentID; }
			set 
			{
				OdbClassHelper.CheckCPAssign(this, "ParentID", _fld__ParentID, value);
				_fld__ParentID = value;
				FirePropertyChanged("ParentID");
				_fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent)); 
			}
		}

		private string _fld__Key;
		private string _org__Key;
		/// <summary>
		/// [ Property ] [ Database Field = KeyField ]<br/>
		/// Gets or sets Key
		/// </summary>
		[StringValue(Length=50,FieldName="KeyField")][NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=2)]
		public virtual string Key
		{
			get { return _fld__Key; }
			set 
			{
				// Key is the third key part and is stored in column KeyField. Changing it does not
				// affect the Parent link.
				OdbClassHelper.CheckCPAssign(this, "Key", _fld__Key, value);
				_fld__Key = value;
				FirePropertyChanged("Key");
			}
		}

		private string _fld__Value;
		private string _org__Value;
		/// <summary>
		/// [ Property ] [ Database Field = ValueField ]<br/>
		/// Gets or sets Value
		/// </summary>
		[StringValue(FieldName="ValueField")]
		public virtual string Value
		{
			get { return _fld__Value; }
			set 
			{
				// Value is not part of the primary key, so it uses CheckAssign instead of
				// CheckCPAssign. It is stored in column ValueField and nn_verifyData applies no
				// length limit to it.
				OdbClassHelper.CheckAssign(this, "Value", _fld__Value, value);
				_fld__Value = value;
				FirePropertyChanged("Value"); 
			}
		}

		/// <summary>
		/// Caches the resolved IndexingClientInfo. Each Unresolve call forces the next Parent read
		/// to look it up again from the current key fields.
		/// </summary>
		private LinkToValue<IndexingClientInfo> _fld__Parent;		
		[LinkTo(LinkFields="Application,ParentID",Indexed=true,Constraint=ConstraintModes.None)]
		public virtual IndexingClientInfo Parent
		{
			get 
			{ 
				// A null Application or an empty Guid means there is no parent. For example,
				// Application "app" with ParentID Guid.Empty resolves to null without any lookup.
				if (_fld__Application == null || _fld__ParentID == default(Guid))
					_fld__Parent.ResolveNull();
				else
					_fld__Parent.Resolve(new IndexingClientInfo.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__ParentID), this); 
				return _fld__Parent.Value;
			}
			set 
			{ 
				OdbClassHelper.CheckLinkAssign(this, "Parent", _fld__Parent, value);
				// Clearing the link goes through both setters, so each one raises its own change
				// event and refreshes the foreign key.
				if (value == null) { Application = null;ParentID = default(Guid);return;}
				// Position 0 of the parent's key holds Application and position 1 holds ParentID,
				// the same order used when building IndexingClientInfo.PrimaryKey in the getter.
				// The setters used here unresolve the link, so the next get resolves it again from
				// these values.
				object[] key = ((IOdbClass)value).GetPrimaryKey().Keys();
				Application = (string)key[0];ParentID = (Guid)key[1];
				this.FirePropertyChanged("Parent");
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
            // Synchronized on an instance accessor locks this object, so concurrent subscribe and
            // unsubscribe calls cannot lose a handler.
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
            // nn_Event is null while no handler is subscribed, and it is passed to the helper as
            // it is.
            OdbClassHelper.PropertyChanged(nn_Event, this, propertyName);
        }

		#region Nolics System Variables



		ObKey IOdbClass.GetPrimaryKey()
		{
			// If any of the three parts is missing, the result is the DBNull key and never a
			// partially filled key.
			if (_fld__Application == null || _fld__ParentID == default(Guid) || _fld__Key == null)
				return new PrimaryKey(nn_provider, DBNull.Value);

			return new PrimaryKey(
				nn_provider, 
				_fld__Application
				,_fld__ParentID
				,_fld__Key
				);
		}

		IOdbView IOdbView.LoadDSData(Nolics.ORMapper.Base.OdbSerializationLoad serInfo)
		{
            // The order matters: begin, read the fields, then end. The end step receives the state
            // fields by ref and returns the view to use.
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
            // Key and Value are read under their column names, KeyField and ValueField. ParentID
            // goes through GuidValueAttribute to convert from the data-source form.
            _fld__Application = (string)serInfo.GetValue("Application", false);
            _org__Application = (string)serInfo.GetValue("Application", true);
            _fld__ParentID = (Guid)GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", false));
            _org__ParentID = (Guid)GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", true));
            _fld__Key = (string)serInfo.GetValue("KeyField", false);
            _org__Key = (string)serInfo.GetValue("KeyField", true);
            _fld__Value = (string)serInfo.GetValue("ValueField", false);
            _org__Value = (string)serInfo.GetValue("ValueField", true);
			// Drops any previously resolved parent so the next Parent read uses the keys just
			// loaded.
			_fld__Parent.Unresolve();
		}
		void IOdbView.LoadedDSData(Nolics.ORMapper.Base.GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}
		/// <summary>
		/// Rehook things.
		/// </summary>
		protected virtual void nn_LoadedDSData(Nolics.ORMapper.Base.GroupLoader loader)
		{
            // Reading Parent here resolves the link first, and PreloadLink then receives the
            // resolved object.
            if (LinkToAttribute.LoadedInGroup(loader, null) )
            {
                LinkToAttribute.PreloadLink(Parent);
            }
		}

		void IOdbView.SaveDSData(Nolics.ORMapper.Base.OdbSerializationSave serInfo)
		{
			// The helper's class-level save runs before the field values are written.
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}
		/// <summary>
		/// save this group to SerInfo
		/// </summary>
		protected virtual void nn_SaveDSData(Nolics.ORMapper.Base.OdbSerializationSave serInfo)
		{
			// Each column is passed with both its current and original values under the same names
			// used by nn_LoadDSData.
			serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
			serInfo.SetValue("ParentID", this, GuidValueAttribute.ValueToDS(_fld__ParentID), GuidValueAttribute.ValueToDS(_org__ParentID), typeof(Guid));
			serInfo.SetValue("KeyField", this, _fld__Key, _org__Key, typeof(string));
			serInfo.SetValue("ValueField", this, _fld__Value, _org__Value, typeof(string));
		}
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
            // Copying current into original first means a later undo returns to the values the
            // object was created with, not to defaults.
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
			// The subclass hook runs before the object is marked deleted.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state); 
		}
		protected virtual void nn_DeleteObject()
		{
		}



		void IOdbClass.BeginCommit()
		{
			// The helper's class-level check runs first, then the length checks.
			OdbClassHelper.VerifyClass(this); 
			nn_verifyData();
		}
		/// <summary>
		/// check property values for range or format errors before commit
		/// </summary>
		protected virtual void nn_verifyData()
		{
			// These limits match StringValue Length=50. For example, a 51-character Key throws
			// LengthException("Key", 50), while a null value passes.
			if (Application != null && Application.Length > 50)
				throw new LengthException("Application", 50);
			if (Key != null && Key.Length > 50)
				throw new LengthException("Key", 50);
		}


		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			// Undo restores the original values. Otherwise the current values become the new
			// baseline for the next undo.
			if (undo) nn_undo(); else nn_committed();
 		}
		protected virtual void nn_undo()
		{ 
			_fld__Application = _org__Application;
			_fld__ParentID = _org__ParentID;
			_fld__Key = _org__Key;
			_fld__Value = _org__Value;
			// Undo can change Application or ParentID, so the cached Parent is dropped.
			_fld__Parent.Unresolve();
		}
		protected virtual void nn_committed()
		{ 
			_org__Application = _fld__Application;
			_org__ParentID = _fld__ParentID;
			_org__Key = _fld__Key;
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
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			// Index 0 is the only foreign key; every other index returns null.
			if (index == 0)
			{
				if (_fld__Application == null || _fld__ParentID == default(Guid))
					return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
				return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ParentID);
			}
			return null;
		}
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			// Builds the same key as the index overload, selected by type instead of position.
			if (keyType == typeof(FK__Parent)) 
			{
				if (_fld__Application == null || _fld__ParentID == default(Guid))
					return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
				return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ParentID);
			}
			return null;
		}
 

		#endregion

		#region Primary Key
		/// <summary>
		/// Value key for a client setting, built from the tuple (Application, ParentID, Key).
		/// </summary>
		public class PrimaryKey : ObKey
		{
			public PrimaryKey(OdbDataProvider provider,string p__Application,Guid p__ParentID,string p__Key)
				:base(provider)
			{
				this.f__Application = p__Application;
				this.f__ParentID = p__ParentID;
				this.f__Key = p__Key;
			}

			/// <summary>
			/// Reads positions 0, 1 and 2 in the same order that Keys() writes them.
			/// </summary>
			public PrimaryKey(ObKey key)
				:base(key)
			{
				object[] kv = key.Keys();
				this.f__Application = (string)kv[0];
				this.f__ParentID = (Guid)kv[1];
				this.f__Key = (string)kv[2];
			}

			/// <summary>
			/// The null-key form leaves all three parts unset.
			/// </summary>
			public PrimaryKey(OdbDataProvider provider, DBNull _null):base(provider,_null)
			{
			}

			private string f__Application;
			private Guid f__ParentID;
			private string f__Key;

			protected override bool KeysEqual(ObKey key)
			{
				// String == compares ordinally and case-sensitively, and Guid compares by value.
				// The argument is cast to PrimaryKey.
				return this.f__Application == ((PrimaryKey)key).f__Application && 
					this.f__ParentID == ((PrimaryKey)key).f__ParentID && 
					this.f__Key == ((PrimaryKey)key).f__Key;
			}
		
			protected override int KeysHash()
			{
				// Combines the three part hashes pairwise with AddHash: first Application with
				// ParentID, then that result with Key.
				return AddHash(AddHash(this.f__Application.GetHashCode(), this.f__ParentID.GetHashCode()), this.f__Key.GetHashCode());
			}
		
			public override object[] Keys()
			{
				object[] keys = new object[3];
                keys[0] = this.f__Application;
                keys[1] = this.f__ParentID;
                keys[2] = this.f__Key;
				return keys;
			}
 
		}
		#endregion

        #region Foreign Key Classes
		/// <summary>
		/// Key of the parent IndexingClientInfo, made of the same two fields listed in the LinkTo
		/// attribute's LinkFields.
		/// </summary>
		public class FK__Parent : ObKey
        {
		    public FK__Parent(OdbDataProvider provider,string p__Application,Guid p__ParentID )
      			:base(provider)
			{
                this.f__Application = p__Application;
                this.f__ParentID = p__ParentID;
			}

			public FK__Parent(ObKey key)
				:base(key)
			{
				object[] kv = key.Keys();
				this.f__Application = (string)kv[0];
				this.f__ParentID = (Guid)kv[1];
			}

			public FK__Parent(OdbDataProvider provider, DBNull _null):base(provider,_null)
			{
			}
            private string f__Application;
            private Guid f__ParentID;
            protected override bool KeysEqual(ObKey key)
            {
                // Two FK__Parent keys are equal when both Application (ordinal string comparison)
                // and ParentID match.
                return this.f__Application == ((FK__Parent)key).f__Application && 
                    this.f__ParentID == ((FK__Parent)key).f__ParentID ;
            }
            protected override int KeysHash()
            {
                return AddHash(this.f__Application.GetHashCode(), 
                    this.f__ParentID.GetHashCode());
            }
            public override object[] Keys()
            {
                object[] keys = new object[2];
                keys[0] = this.f__Application;
                keys[1] = this.f__ParentID;
                return keys;
            }
        }
        #endregion
	}
}
