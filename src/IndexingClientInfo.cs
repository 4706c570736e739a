/*
 * Persists an indexing client's record, keyed by an application string plus a client GUID, and
 * links it to a parent IndexingServiceInfo through a two-part foreign key (Application, ParentID).
 * It also owns a set of ClientSetting child rows that are edited through a key/value dictionary.
 * Property setters check the assignment through a helper and raise PropertyChanged; the setters of
 * the link columns also drop the cached parent and recompute the foreign key. The persistence
 * framework drives the object through its interface members: LoadDSData then LoadedDSData on load,
 * SaveDSData on save, and Create, Join/Leave and BeginCommit around transactions. Each column
 * keeps a current value and an original value, and Leave either restores the originals or accepts
 * the current values.
 */
namespace Telerik.Search.Data {
	using System;
	using System.Data;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.ComponentModel;
	using Telerik.Framework.Search;
	using Telerik.Utilities;
	
	using Nolics.ORMapper.Base;
	using Nolics.ORMapper.Base.Qf;
	
	[NObject(TableName="sf_Search_IndexignClient"), DataSource]
	public class IndexingClientInfo : IServiceClientInfo, IOdbEventVerify, IOdbEventDelete, IOdbClass, IOdbView, INotifyPropertyChanged {
		/// <summary>
		/// The interface identity is only ClientID, the second half of the primary key; Application
		/// is not part of it.
		/// </summary>
		Guid IServiceClientInfo.ID {
			get { return this.ClientID; }
			set { this.ClientID = value; }
		}

		/// <summary>
		/// Stored as an assembly-qualified name ("type full name, assembly full name") and resolved
		/// again on every read; a null or empty name reads back as null, and assigning null stores
		/// an empty string rather than null.
		/// </summary>
		public Type ClientType 
		{
			get {
				if (string.IsNullOrEmpty(this.ClientTypeName))
					return null;
				else
					return TypeResolutionService.ResolveType( this.ClientTypeName );
			}
			set {
				if (value == null)
					this.ClientTypeName = string.Empty;
				else 
					this.ClientTypeName = value.FullName + ", " + value.Assembly.FullName;
			}
		}
		
		/// <summary>
		/// Null until Settings is first read, then built once from the stored rows; nothing in this
		/// class clears it afterwards, so rows changed later are not reflected in it.
		/// </summary>
		private IDictionary<string, string> settings = null;
		public IDictionary<string, string> Settings 
		{
			get {
				if (settings == null) {
					// Reading Count refreshes the relation, so the loop uses the non-refreshing
					// accessor to avoid a second refresh; Dictionary.Add throws if two stored rows
					// share a key.
					settings = new Dictionary<string, string>( SettingsImpl.Count );
					foreach (ClientSetting s in SettingsImpl_static)
						settings.Add( s.Key, s.Value );
				}
				return settings;
			}
		}

		IIndexingServiceInfo IServiceClientInfo.Parent {
			get { return Parent; }
			set { Parent = ( IndexingServiceInfo )value; }
		}

		/// <summary>
		/// Writes dictionary edits back as ClientSetting rows in the current transaction and skips
		/// objects already marked deleted. If Settings was never read, reading it here builds it
		/// from the rows, every value matches and nothing is written. Rows whose key is absent from
		/// the dictionary are left as they are.
		/// </summary>
		public void VerifyObject()
		{
			IOdbClass c = this;
			if (c.CurrentState == OdbObjectStates.Deleted)
				return;

			ClientSetting setting;
			int count, index;
			foreach (KeyValuePair<string, string> pair in Settings) {
				setting = null;
				// A linear search by key, with Count refreshing the relation once per dictionary
				// entry; with 3 entries and 5 rows this is at most 15 key comparisons.
				for (count = SettingsImpl.Count, index = 0; index < count; index++) {
					if (SettingsImpl_static[index].Key == pair.Key) {
						setting = SettingsImpl_static[index];
						if (setting.Value == pair.Value)
							break;

						// The existing row is joined to this object's transaction before its value
						// changes, so the change is committed or undone together with this object.
						c.CurrentTransaction.Join( setting );
						setting.Value = pair.Value;
						break;
					}
				}

				if (setting == null) {
					// No row has this key yet, so a new child is created; Key and Parent are set
					// before Create, and the new row uses this object's provider.
					setting = new ClientSetting();
					setting.Key = pair.Key;
					setting.Parent = this;
					c.CurrentTransaction.Create( setting, nn_provider );
					setting.Value = pair.Value;
				}
			}
		}

		/// <summary>
		/// Removes every stored child setting in this object's current transaction when the object
		/// itself is deleted.
		/// </summary>
		public void DeleteObject()
		{
			// Reading Count through SettingsImpl refreshes the stored children; the cached
			// Settings dictionary may not hold them all.
			if (SettingsImpl.Count > 0) {
				Transaction tr = ((IOdbClass)this).CurrentTransaction;
				// Create static collection
				List<ClientSetting> colSettings = new List<ClientSetting>( SettingsImpl_static );
				foreach (ClientSetting setting in colSettings) {
					tr.Delete( setting );
				}
			}
		}

		public IndexingClientInfo() 
		{
			// Only initializes the object; provider, cache, state and transaction are filled later
			// by Create, Attach or LoadDSData.
			OdbClassHelper.ContructClass( this );
		}

		OdbDataProvider IOdbView.Provider 
		{
			get { return nn_provider; }
		}

		ObDataCache IOdbView.Cache 
		{
			get { return nn_cache; }
		}

		OdbObjectStates IOdbClass.CurrentState 
		{
			get { return nn_state; }
		}

		Transaction IOdbClass.CurrentTransaction 
		{
			get { return nn_transaction; }
		}

		/// <summary>
		/// These four are written only by the helper through ref parameters, in LoadDSData, Create,
		/// Attach, Undelete, Delete, Join and Leave.
		/// </summary>
		OdbDataProvider nn_provider;
		ObDataCache nn_cache = null;
		Transaction nn_transaction = null;
		OdbObjectStates nn_state;
		/// <summary>
		/// Each _fld/_org pair holds the current value and the value as last loaded or committed;
		/// nn_undo copies original to current, nn_committed copies current to original, and
		/// SaveDSData passes both.
		/// </summary>
		string _fld__Application;
		string _org__Application;
		[NControlProperty(NControlPropertyTypes.Hidden), StringValue(Length=50)]
		public virtual string Application 
		{
			get { return _fld__Application; }
			set {
				// Application and ClientID form the primary key and are checked with
				// CheckCPAssign, while the other columns use CheckAssign.
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
				
				// Reset object link pointer
				_fld__Parent.Unresolve();
				// Update foreign key
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		Guid _fld__ClientID;
		Guid _org__ClientID;
		/// <summary>
		/// Create also fills an empty ClientID with a new GUID.
		/// </summary>
		[NControlProperty(NControlPropertyTypes.Hidden, Ordinal=1), GuidValue(AutoGenGUID=true)]
		public virtual Guid ClientID 
		{
			get { return _fld__ClientID; }
			set {
				OdbClassHelper.CheckCPAssign(this, "ClientID", _fld__ClientID, value);
				_fld__ClientID = value;
				FirePropertyChanged("ClientID");
			}
		}
		string _fld__Name;
		string _org__Name;
		[StringValue(Length=50)]
		public virtual string Name 
		{
			get { return _fld__Name; }
			set {
				OdbClassHelper.CheckAssign(this, "Name", _fld__Name, value);
				_fld__Name = value;
				FirePropertyChanged("Name");
			}
		}
		string _fld__Description;
		string _org__Description;
		[StringValue(Length=250)]
		public virtual string Description 
		{
			get { return _fld__Description; }
			set {
				OdbClassHelper.CheckAssign(this, "Description", _fld__Description, value);
				_fld__Description = value;
				FirePropertyChanged("Description");
			}
		}
		string _fld__ClientTypeName;
		string _org__ClientTypeName;
		[StringValue(Length=250)]
		public virtual string ClientTypeName 
		{
			get { return _fld__ClientTypeName; }
			set {
				OdbClassHelper.CheckAssign(this, "ClientTypeName", _fld__ClientTypeName, value);
				_fld__ClientTypeName = value;
				FirePropertyChanged("ClientTypeName");
			}
		}
		string _fld__SettingsControl;
		string _org__SettingsControl;
		[StringValue(Length=250)]
		public virtual string SettingsControl 
		{
			get { return _fld__SettingsControl; }
			set {
				OdbClassHelper.CheckAssign(this, "SettingsControl", _fld__SettingsControl, value);
				_fld__SettingsControl = value;
				FirePropertyChanged("SettingsControl");
			}
		}
		string _fld__ViewSettingsControl;
		string _org__ViewSettingsControl;
		[StringValue(Length=250)]
		public virtual string ViewSettingsControl 
		{
			get { return _fld__ViewSettingsControl; }
			set {
				OdbClassHelper.CheckAssign(this, "ViewSettingsControl", _fld__ViewSettingsControl, value);
				_fld__ViewSettingsControl = value;
				FirePropertyChanged("ViewSettingsControl");
			}
		}
		Guid _fld__ParentID;
		Guid _org__ParentID;
		[GuidValue]
		public virtual Guid ParentID 
		{
			get { return _fld__ParentID; }
			set {
				OdbClassHelper.CheckAssign(this, "ParentID", _fld__ParentID, value);
				_fld__ParentID = value;
				FirePropertyChanged("ParentID");
				
				// Reset object link pointer
				_fld__Parent.Unresolve();
				// Update foreign key
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		/// <summary>
		/// Resolved on each read from Application and ParentID; a null Application or an empty
		/// ParentID gives a null parent.
		/// </summary>
		LinkToValue<IndexingServiceInfo> _fld__Parent;
		[LinkTo(LinkFields="Application,ParentID", Indexed = true, Constraint = ConstraintModes.None)]
		public virtual IndexingServiceInfo Parent 
		{
			get {
				if (_fld__Application == null || _fld__ParentID == Guid.Empty) {
					_fld__Parent.ResolveNull();
				} else {
					_fld__Parent.Resolve(new IndexingServiceInfo.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__ParentID), this);
				}
				return _fld__Parent.Value;
			}
			set {
				OdbClassHelper.CheckLinkAssign(this, "Parent", _fld__Parent, value);
				if (value == null) {
					Application = null;
					ParentID = Guid.Empty;
				} else {
					// The parent's key parts are read in the order (application, ID). Because
					// Application is shared with this object's own primary key, assigning a parent
					// from another application also changes this object's key.
					object[] pk = ((IOdbClass)value).GetPrimaryKey().Keys();
					Application = (string)pk[0];
					ParentID = (Guid)pk[1];
				}
			}
		}
		Relation__SettingsImpl _fld__SettingsImpl;
		/// <summary>
		/// Lazily creates the child relation and, on every read, auto-refreshes it using a foreign
		/// key built from this object's primary key.
		/// </summary>
		[RelationTo(Transient = true, ChildLinkProperty = "Parent")]
		private Relation__SettingsImpl SettingsImpl 
		{
			get {
				if (_fld__SettingsImpl == null)
					_fld__SettingsImpl = new Relation__SettingsImpl( this, "Parent", false );
				_fld__SettingsImpl.DoAutoRefresh( new ClientSetting.FK__Parent( ((IOdbClass)this).GetPrimaryKey() ) );
				return _fld__SettingsImpl;
			}
		}
		/// <summary>
		/// Same relation, but without the refresh; used where a refresh has just happened or where
		/// loading supplies the rows.
		/// </summary>
		private Relation__SettingsImpl SettingsImpl_static {
			get {
				if (_fld__SettingsImpl == null)
					_fld__SettingsImpl = new Relation__SettingsImpl( this, "Parent", false );
				return _fld__SettingsImpl;
			}
		}
		
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		public virtual void FirePropertyChanged(string propertyName) 
		{
			OdbClassHelper.PropertyChanged( PropertyChanged, this, propertyName );
		}

		/// <summary>
		/// With a null Application or an empty ClientID the key is a DBNull key; for example, a new
		/// object before Create has an empty ClientID, so it has a null key.
		/// </summary>
		ObKey IOdbClass.GetPrimaryKey() 
		{
			if (this._fld__Application == null || this._fld__ClientID == Guid.Empty) {
				return new PrimaryKey(nn_provider, DBNull.Value);
			}
			return new PrimaryKey(nn_provider, this._fld__Application, this._fld__ClientID);
		}

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			// Order matters: loading begins, the fields are filled, then EndLoadClass sets state,
			// transaction, provider and cache through ref parameters.
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo) 
		{
			// Each column is read twice: false gives the current value, true the original.
			this._fld__Application = (string)serInfo.GetValue("Application", false);
			this._org__Application = (string)serInfo.GetValue("Application", true);
			this._fld__ClientID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ClientID", false));
			this._org__ClientID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ClientID", true));
			this._fld__Name = (string)serInfo.GetValue("Name", false);
			this._org__Name = (string)serInfo.GetValue("Name", true);
			this._fld__Description = (string)serInfo.GetValue("Description", false);
			this._org__Description = (string)serInfo.GetValue("Description", true);
			this._fld__ClientTypeName = (string)serInfo.GetValue("ClientTypeName", false);
			this._org__ClientTypeName = (string)serInfo.GetValue("ClientTypeName", true);
			this._fld__SettingsControl = (string)serInfo.GetValue("SettingsControl", false);
			this._org__SettingsControl = (string)serInfo.GetValue("SettingsControl", true);
			this._fld__ViewSettingsControl = (string)serInfo.GetValue("ViewSettingsControl", false);
			this._org__ViewSettingsControl = (string)serInfo.GetValue("ViewSettingsControl", true);
			this._fld__ParentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", false));
			this._org__ParentID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ParentID", true));
			this._fld__Parent.Unresolve();
			// A fresh relation drops children cached from an earlier load; the settings dictionary
			// is not reset here.
			this._fld__SettingsImpl = new Relation__SettingsImpl( this, "Parent", false );
		}

		void IOdbView.LoadedDSData(GroupLoader loader) 
		{
			nn_LoadedDSData(loader);
		}

		protected virtual void nn_LoadedDSData(GroupLoader loader) 
		{
			// The parent is preloaded only when the group loader holds it, and then the children
			// are filled from the same loader.
			if (LinkToAttribute.LoadedInGroup(loader, null))
				LinkToAttribute.PreloadLink(this.Parent);
			this.SettingsImpl_static.LoadRelation2(loader, new ClientSetting.FK__Parent( ((IOdbClass)this).GetPrimaryKey() ), null);
		}

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}

		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo) 
		{
			serInfo.SetValue("Application", this, this._fld__Application, this._org__Application, typeof(string));
			// GUIDs pass through ValueToDS, mirroring ValueFromDS on load.
			serInfo.SetValue("ClientID", this, GuidValueAttribute.ValueToDS(this._fld__ClientID), GuidValueAttribute.ValueToDS(this._org__ClientID), typeof(Guid));
			serInfo.SetValue("Name", this, this._fld__Name, this._org__Name, typeof(string));
			serInfo.SetValue("Description", this, this._fld__Description, this._org__Description, typeof(string));
			serInfo.SetValue("ClientTypeName", this, this._fld__ClientTypeName, this._org__ClientTypeName, typeof(string));
			serInfo.SetValue("SettingsControl", this, this._fld__SettingsControl, this._org__SettingsControl, typeof(string));
			serInfo.SetValue("ViewSettingsControl", this, this._fld__ViewSettingsControl, this._org__ViewSettingsControl, typeof(string));
			serInfo.SetValue("ParentID", this, GuidValueAttribute.ValueToDS(this._fld__ParentID), GuidValueAttribute.ValueToDS(this._org__ParentID), typeof(Guid));
		}

		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			// Originals are set equal to the current values before registering, so a later undo
			// returns to the values as created.
			if (this._fld__ClientID == Guid.Empty) {this._fld__ClientID = Guid.NewGuid();}
			nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this, ref nn_state);
		}

		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		public virtual void Delete()
		{
			// The children check runs before the helper marks this object deleted.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		protected virtual void nn_DeleteObject() 
		{
			SettingsImpl.CheckDelete(new ClientSetting.FK__Parent(((IOdbClass)this).GetPrimaryKey()), "Parent");
		}

		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}

		protected virtual void nn_verifyData() 
		{
			// Limits match the StringValue Length attributes, and null passes; for example, a
			// 51-character Name throws LengthException("Name", 50). The GUID columns are not
			// checked.
			if (this.Application != null && this.Application.Length > 50) {throw new LengthException("Application", 50);}
			if (this.Name != null && this.Name.Length > 50) {throw new LengthException("Name", 50);}
			if (this.Description != null && this.Description.Length > 250) {throw new LengthException("Description", 250);}
			if (this.ClientTypeName != null && this.ClientTypeName.Length > 250) {throw new LengthException("ClientTypeName", 250);}
			if (this.SettingsControl != null && this.SettingsControl.Length > 250) {throw new LengthException("SettingsControl", 250);}
			if (this.ViewSettingsControl != null && this.ViewSettingsControl.Length > 250) {throw new LengthException("ViewSettingsControl", 250);}
		}

		void IOdbClass.Join(Transaction tran) 
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo) 
		{
			// The helper updates transaction and state first; then undo restores the originals, or
			// commit accepts the current values.
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			if (undo) {
				nn_undo();
			} else {
				nn_committed();
			}
		}

		protected virtual void nn_undo() 
		{
			this._fld__Application = this._org__Application;
			this._fld__ClientID = this._org__ClientID;
			this._fld__Name = this._org__Name;
			this._fld__Description = this._org__Description;
			this._fld__ClientTypeName = this._org__ClientTypeName;
			this._fld__SettingsControl = this._org__SettingsControl;
			this._fld__ViewSettingsControl = this._org__ViewSettingsControl;
			this._fld__ParentID = this._org__ParentID;
			this._fld__Parent.Unresolve();
		}

		protected virtual void nn_committed() 
		{
			this._org__Application = this._fld__Application;
			this._org__ClientID = this._fld__ClientID;
			this._org__Name = this._fld__Name;
			this._org__Description = this._fld__Description;
			this._org__ClientTypeName = this._fld__ClientTypeName;
			this._org__SettingsControl = this._fld__SettingsControl;
			this._org__ViewSettingsControl = this._fld__ViewSettingsControl;
			this._org__ParentID = this._fld__ParentID;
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
			switch (index) {
				// Index 0 is the only foreign key (the parent link); any other index gives null.
				case 0: 
					if (this._fld__Application == null || this._fld__ParentID == Guid.Empty) {
						return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
					}
					return new FK__Parent(((IOdbView)this).Provider, this._fld__Application, this._fld__ParentID);
				default: 
					return null;
			}
		}

		protected virtual ObKey nn_GetForeignKey(Type keyType) 
		{
			// Only FK__Parent is recognized; any other key type gives null.
			if (keyType == (typeof(FK__Parent))) {
				if (this._fld__Application == null || this._fld__ParentID == Guid.Empty) {
					return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
				}
				return new FK__Parent(((IOdbView)this).Provider, this._fld__Application, this._fld__ParentID);
			}
			return null;
		}

		/// <summary>
		/// Two-part key in the order (Application, ClientID); Keys returns that order, and the
		/// ObKey constructor expects it.
		/// </summary>
		public class PrimaryKey : ObKey {
			private string f__Application;
			private Guid f__ClientID;

			public PrimaryKey(OdbDataProvider _provider, string p__Application, Guid p__ClientID) : 
					base(_provider){
				this.f__Application = p__Application;
				this.f__ClientID = p__ClientID;
			}
			
			public PrimaryKey(ObKey key) : 
					base(key) {
				object[] keyParts = key.Keys();
				this.f__Application = (string)keyParts[0];
				this.f__ClientID = (Guid)keyParts[1];
			}
			
			public PrimaryKey(OdbDataProvider _provider, DBNull _null) : 
					base(_provider, _null) {
			}
			
			protected override bool KeysEqual(ObKey key) 
			{
				return ((this.f__Application == ((PrimaryKey)key).f__Application) && (this.f__ClientID == ((PrimaryKey)key).f__ClientID));
			}
			
			protected override int KeysHash() 
			{
				return ObKey.AddHash((this.f__Application).GetHashCode(), (this.f__ClientID).GetHashCode());
			}
			
			public override object[] Keys() 
			{
				object[] keys = new object[2];
				keys[0] = f__Application;
				keys[1] = f__ClientID;
				return keys;
			}
		}

		/// <summary>
		/// Same shape as PrimaryKey but over (Application, ParentID), matching the LinkFields of
		/// Parent.
		/// </summary>
		public class FK__Parent : ObKey {
			private string f__Application;
			private Guid f__ParentID;

			public FK__Parent(OdbDataProvider _provider, string p__Application, Guid p__ParentID) : 
					base(_provider){
				this.f__Application = p__Application;
				this.f__ParentID = p__ParentID;
			}
			
			public FK__Parent(ObKey key) : 
					base(key) {
				object[] keyParts = key.Keys();
				this.f__Application = (string)keyParts[0];
				this.f__ParentID = (Guid)keyParts[1];
			}
			
			public FK__Parent(OdbDataProvider _provider, DBNull _null) : 
					base(_provider, _null) {
			}
			
			protected override bool KeysEqual(ObKey key) 
			{
				return ((this.f__Application == ((FK__Parent)key).f__Application) && (this.f__ParentID == ((FK__Parent)key).f__ParentID));
			}
			
			protected override int KeysHash() 
			{
				return ObKey.AddHash((this.f__Application).GetHashCode(), (this.f__ParentID).GetHashCode());
			}
			
			public override object[] Keys() 
			{
				object[] keys = new object[2];
				keys[0] = f__Application;
				keys[1] = f__ParentID;
				return keys;
			}
		}

		/// <summary>
		/// Typed relation holding this client's ClientSetting rows.
		/// </summary>
		public class Relation__SettingsImpl : Relation<ClientSetting> {
			public Relation__SettingsImpl(IOdbClass parent, string linkProperty, bool fLoaded) : 
					base(parent, linkProperty, fLoaded) {
			}
		}
	}
}
