/*
 * Stores indexing services, their clients and named string variables through an ORM provider,
 * keying each record by the application name read from config. Initialize must run first: it sets
 * the application and the provider, then compares the stored global "SchemaVersion" variable with
 * the assembly's build number and upgrades the schema when they differ. CreateService and
 * CreateClient register a new object in a Transaction without committing it. SaveService and
 * SaveClient commit the object's current transaction, or a new one. Get methods attach each loaded
 * object to a transaction so that a later Save can commit edits to it.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Security;
using System.Security.Permissions;

using Nolics.ORMapper.Base;

using Telerik.Framework.Search;
using Telerik.Search.Data.Resources;
using Telerik.DataAccess;

namespace Telerik.Search.Data
{
	/// <summary>
	/// Index data provider that stores indexing services, clients and variables in a database.
	/// </summary>
	public class DefaultProvider : IndexDataProvider
	{
		/// <summary>
		/// Application key for every record, set from config in Initialize.
		/// </summary>
		private string app;
		private OdbDataProvider	odbProvider;
		public override string Application
		{
			get
			{
				return app;
			}
		}

		public override void SetVariable(string name, string value)
		{
			SetVariable(name, value, false);
		}

		public override void SetVariable(string name, string value, bool global)
		{
			Transaction tr = new Transaction();
			
			Variable variable = new Variable();
			// Global variables are stored under the application key "_", so every application
			// reads and writes the same row, as with SchemaVersion.
			variable.Application = global? "_" : app;
			variable.Name = name;
			// The lookup uses the Application and Name just set. A null result means no row exists
			// yet.
			Variable loaded = (Variable) variable.LoadByPrimaryKey(odbProvider, ObDataCache.Current);
			if (loaded == null)
			{
				loaded = variable;
				// A new row is registered with Create and an existing one with Join, so the Value
				// assigned below is part of the commit in either case.
				tr.Create(loaded, odbProvider);
			}
			else
			{
				tr.Join(loaded);
			}
			loaded.Value = value;

			tr.Commit();
		}

		public override string GetVariable(string name)
		{
			return GetVariable(name, false);
		}

		public override string GetVariable(string name, bool global)
		{
			Variable variable = new Variable();
			variable.Application = global? "_" : app;
			variable.Name = name;
			variable = (Variable)variable.LoadByPrimaryKey(odbProvider, ObDataCache.Current);
			if (variable != null)
				return variable.Value;
			// A missing variable yields an empty string, not null. Initialize treats that as a
			// schema that still needs an upgrade.
			return string.Empty;
		}

		public override IIndexingServiceInfo CreateService( string name, string searchPattern)
		{
			IndexingServiceInfo info = new IndexingServiceInfo();
			info.Application = app;
			info.Name = name;
			info.SearchPattern = searchPattern;
			
			Transaction tr = new Transaction();
			// The new service is not committed here. It reaches the database only when passed to
			// SaveService.
			tr.Create(info, odbProvider);
			return info;
		}

		public override void SaveService( IIndexingServiceInfo service)
		{
			if ( service == null ) 
				throw new ArgumentNullException("service");
			
			IOdbClass oi = service as IOdbClass;
			if ( oi == null )
				throw new NotSupportedException(string.Format(Messages.NotSupportedType, service.GetType().Name));

			// New objects are exempt from the provider check because they have not been tied to a
			// provider yet.
			if ( oi.CurrentState != OdbObjectStates.New && oi.Provider != odbProvider )
				throw new InvalidOperationException(Messages.ItemBelongsToOtherProvider);

			// The object's existing transaction, for example the one opened by CreateService or
			// GetService, is reused so that its pending changes are committed.
			Transaction tr = oi.CurrentTransaction;
			if ( tr == null )
			{
				tr = new Transaction();
				if ( oi.CurrentState == OdbObjectStates.New )
					tr.Create(oi, odbProvider);
				else
					tr.Join(oi);
			}
			tr.Commit();
		}

		public override void DeleteService( IIndexingServiceInfo service)
		{
			if ( service == null ) 
				throw new ArgumentNullException("service");
			IOdbClass oi = service as IOdbClass;
			if ( oi == null )
				throw new NotSupportedException(string.Format(Messages.NotSupportedType, service.GetType().Name));

			// Unlike SaveService, this check has no exemption for New objects.
			if ( oi.Provider != odbProvider )
				throw new InvalidOperationException(Messages.ItemBelongsToOtherProvider);

			Transaction tr = oi.CurrentTransaction;
			if ( tr == null )
				tr = new Transaction();
			tr.Delete(oi);
			tr.Commit();
		}

		public override void DeleteService(Guid id)
		{
			// GetService returns null for Guid.Empty or an unknown id, so this call then throws
			// ArgumentNullException.
			DeleteService(GetService(id));
		}

		public override IIndexingServiceInfo GetService(Guid id)
		{
			// Guid.Empty returns null without querying the database.
			if ( id == Guid.Empty )
				return null;

			IndexingServiceInfo info = new IndexingServiceInfo();
			info.ServiceID = id;
			info.Application = app;
			info = (IndexingServiceInfo) info.LoadByPrimaryKey(odbProvider, ObDataCache.Current);
			if ( info != null )
			{
				IOdbClass ioi = info as IOdbClass;
				// Joining a transaction here lets a later SaveService find a current transaction
				// and commit any edits.
				if ( ioi.CurrentTransaction == null )
				{
					Transaction tr = new Transaction();
					tr.Join(ioi);
				}
			}
			return info;
		}

		public override IList GetServices()
		{
			Services services = new Services();
			// Provider and Application must be set before LoadAll.
			services.Provider = odbProvider;
			services.Application = app;
			services.LoadAll();
			return services;
		}

		public override IServiceClientInfo CreateClient( Guid serviceId)
		{
			return CreateClient( GetService(serviceId) );
		}

		public override IServiceClientInfo CreateClient( IIndexingServiceInfo service)
		{
			if ( service == null ) 
				throw new ArgumentNullException("service");
			
			IndexingClientInfo info = new IndexingClientInfo();
			// The cast throws InvalidCastException when the service is not an IndexingServiceInfo.
			info.Parent = (IndexingServiceInfo) service;
			
			Transaction tr = new Transaction();
			tr.Create(info, odbProvider);
			return info;
		}

		public override void SaveClient( IServiceClientInfo client)
		{
			if ( client == null ) 
				throw new ArgumentNullException("client");
			
			IOdbClass oi = client as IOdbClass;
			if ( oi == null )
				throw new NotSupportedException(string.Format(Messages.NotSupportedType, client.GetType().Name));

			if ( oi.CurrentState != OdbObjectStates.New && oi.Provider != odbProvider )
				throw new InvalidOperationException(Messages.ItemBelongsToOtherProvider);

			Transaction tr = oi.CurrentTransaction;
			if ( tr == null )
			{
				tr = new Transaction();
				if ( oi.CurrentState == OdbObjectStates.New )
					tr.Create(oi, odbProvider);
				else
					tr.Join(oi);
			}
			tr.Commit();
		}

		public override void DeleteClient( IServiceClientInfo client)
		{
			if ( client == null ) 
				throw new ArgumentNullException("client");
			IOdbClass oi = client as IOdbClass;
			if ( oi == null )
				throw new NotSupportedException(string.Format(Messages.NotSupportedType, client.GetType().Name));

			if ( oi.Provider != odbProvider )
				throw new InvalidOperationException(Messages.ItemBelongsToOtherProvider);

			Transaction tr = oi.CurrentTransaction;
			if ( tr == null )
				tr = new Transaction();
			tr.Delete(oi);
			tr.Commit();
		}

		public override void DeleteClient( Guid id)
		{
			DeleteClient(GetClient(id));
		}


		public override IServiceClientInfo GetClient(Guid id)
		{
			if ( id == Guid.Empty )
				return null;

			IndexingClientInfo info = new IndexingClientInfo();
			info.ClientID = id;
			info.Application = app;
			info = (IndexingClientInfo) info.LoadByPrimaryKey(odbProvider, ObDataCache.Current);
			if ( info != null )
			{
				IOdbClass ioi = info as IOdbClass;
				if ( ioi.CurrentTransaction == null )
				{
					Transaction tr = new Transaction();
					tr.Join(ioi);
				}
			}
			return info;
		}



		public override void Initialize(string name, NameValueCollection config)
		{
			// The lock serialises concurrent Initialize calls on the same instance.
			lock(this)
			{
				// Use a default name if none was given
				if (name == null || name.Length == 0)
					name = "DefaultIndexDataProvider";

				// Add a default "description" attribute to config if the
				// attribute doesn't exist or is empty
				if (string.IsNullOrEmpty(config["description"]))
				{
					config["description"] = Messages.DefaultProviderDescription;
				}

				// The app and odbProvider fields must be set before GetVariable below, which
				// depends on both.
				app = ApplicationHelper.GetApplication( config);

				Assembly assembly = Assembly.GetExecutingAssembly();

				DataConnection.Initialize(false, assembly);
				odbProvider	= NolicsHelper.SetConnection( config["connectionStringName"], name);
				bool doUpgrade = false;

				try
				{
					string schemaVersion = GetVariable( "SchemaVersion", true);
					// For example, a stored "12" with build 12 skips the upgrade, while a stored
					// "11" or an empty value triggers it. A parse or database error is caught
					// below and also triggers an upgrade.
					if ( string.IsNullOrEmpty(schemaVersion) || (int.Parse(schemaVersion) != assembly.GetName().Version.Build) )
						doUpgrade = true;
				}
				catch
				{
					doUpgrade = true;
				}
				if ( doUpgrade )
				{
					// Upgrading requires unrestricted security permission. Without it,
					// initialisation fails with ProviderDatabaseUpgradeException.
					SecurityPermission perm = new SecurityPermission(PermissionState.Unrestricted);
					if ( !SecurityManager.IsGranted(perm) )
						throw new ProviderDatabaseUpgradeException(name);
					odbProvider.Upgrade();
					// The build number is recorded once the upgrade succeeds. It is formatted in
					// the current culture, matching the int.Parse call that reads it back.
					SetVariable( "SchemaVersion", assembly.GetName().Version.Build.ToString(System.Threading.Thread.CurrentThread.CurrentCulture), true);
				}

				// Call the base class's Initialize method
				base.Initialize(name, config);
			}
		}
	}
}
