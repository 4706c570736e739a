/*
 * Builds a DefaultProvider from the application settings, then maps the first command-line
 * argument to one provider call on indexing services, their clients or named variables, and prints
 * what comes back. Main turns any exception into its message on standard error and exit code 1,
 * and returns 0 otherwise. Initialize runs before Run because every command goes through the
 * provider. Client settings arrive as KEY=VALUE arguments, which SetSettings writes into the
 * client before it is saved.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using Telerik.Framework.Search;
using Telerik.Search.Data;

// The host's part: creates the provider from App.config, runs one command and prints its result.
static class Program
{
    static int Main(string[] args)
    {
        try
        {
            DefaultProvider provider = new DefaultProvider();
            // The settings are copied into a new NameValueCollection, so the provider gets a
            // collection of its own that it can change, unlike the read-only AppSettings.
            provider.Initialize(null, new NameValueCollection(ConfigurationManager.AppSettings));
            Run(provider, args);
            return 0;
        }
        catch (Exception e)
        {
            // Too few arguments (IndexOutOfRangeException), a malformed Guid (FormatException) and
            // an unknown command all end here with exit code 1.
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    static void Run(DefaultProvider provider, string[] args)
    {
        // With no arguments the command is empty, which falls to default and throws the usage
        // text.
        string command = args.Length > 0 ? args[0] : "";
        switch (command)
        {
            case "services":
                foreach (IIndexingServiceInfo service in provider.GetServices())
                    Console.WriteLine(service.ID + "  " + service.Name + "  " + service.SearchPattern);
                break;
            case "add-service":
                // args[1] is the name and args[2] the search pattern, and SaveService stores the
                // service before its ID is printed.
                IIndexingServiceInfo created = provider.CreateService(args[1], args[2]);
                provider.SaveService(created);
                Console.WriteLine(created.ID);
                break;
            case "service":
                IIndexingServiceInfo found = provider.GetService(new Guid(args[1]));
                if (found == null)
                    throw new ArgumentException("No service " + args[1] + ".");
                Console.WriteLine(found.ID + "  " + found.Name + "  " + found.SearchPattern);
                foreach (IServiceClientInfo client in found.ServiceClients)
                    Console.WriteLine("  client " + client.ID + "  " + client.Name);
                break;
            case "delete-service":
                provider.DeleteService(new Guid(args[1]));
                break;
            case "add-client":
                IServiceClientInfo added = provider.CreateClient(new Guid(args[1]));
                added.Name = args[2];
                // With throwOnError true, a type name that can't be resolved throws here, before
                // anything is saved. Types outside the calling assembly and mscorlib need an
                // assembly-qualified name.
                added.ClientType = Type.GetType(args[3], true);
                // Settings start at args[4], after the command, service ID, name and type.
                SetSettings(added, args, 4);
                provider.SaveClient(added);
                Console.WriteLine(added.ID);
                break;
            case "client":
                IServiceClientInfo info = provider.GetClient(new Guid(args[1]));
                if (info == null)
                    throw new ArgumentException("No client " + args[1] + ".");
                Console.WriteLine(info.ID + "  " + info.Name + "  " + info.ClientType);
                foreach (var setting in info.Settings)
                    Console.WriteLine("  " + setting.Key + "=" + setting.Value);
                Console.WriteLine("  service " + info.Parent.ID + "  " + info.Parent.Name);
                break;
            case "set-settings":
                IServiceClientInfo changed = provider.GetClient(new Guid(args[1]));
                if (changed == null)
                    throw new ArgumentException("No client " + args[1] + ".");
                // Settings start at args[2]. A given key overwrites its old value, and keys that
                // aren't named keep theirs.
                SetSettings(changed, args, 2);
                provider.SaveClient(changed);
                break;
            case "delete-client":
                provider.DeleteClient(new Guid(args[1]));
                break;
            case "set":
                // The variable is global only when a fourth argument is the literal "global"; if
                // it is absent or anything else, the flag is false.
                provider.SetVariable(args[1], args[2], args.Length > 3 && args[3] == "global");
                break;
            case "get":
                Console.WriteLine(provider.GetVariable(args[1], args.Length > 2 && args[2] == "global"));
                break;
            default:
                throw new ArgumentException("Commands: services | add-service NAME PATTERN | service ID | delete-service ID"
                    + " | add-client SERVICE-ID NAME TYPE [KEY=VALUE ...] | client ID | set-settings CLIENT-ID KEY=VALUE ..."
                    + " | delete-client ID | set NAME VALUE [global] | get NAME [global]");
        }
    }

    static void SetSettings(IServiceClientInfo client, string[] args, int first)
    {
        for (int i = first; i < args.Length; i++)
        {
            // The split is at the first '=', so "a=b=c" gives key "a" and value "b=c". An argument
            // with no '=' gives -1, and Substring(0, -1) then throws ArgumentOutOfRangeException.
            int equals = args[i].IndexOf('=');
            client.Settings[args[i].Substring(0, equals)] = args[i].Substring(equals + 1);
        }
    }
}
