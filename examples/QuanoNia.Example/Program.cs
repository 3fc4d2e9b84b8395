/*
 * Does a host application's part: creates Application, listens to its events and its Session's,
 * loads a session, prints what the agent holds, checks one component, and disconnects.
 * Arguments: session id, screen name, group id, component name, component type.
 */
using System;
using QuanoNia.Client;
using Version = QuanoNia.Client.Version;

namespace QuanoNia.Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            var application = new Application();
            application.SessionChanged += () => Console.WriteLine("SessionChanged");
            application.SessionInitialized += () => Console.WriteLine("SessionInitialized");
            application.FeedStatusChanged += feedStatus => Console.WriteLine("FeedStatusChanged: {0}", feedStatus);
            application.SessionLoadCompleted += () => Console.WriteLine("SessionLoadCompleted");
            application.SessionError += error => Console.WriteLine("SessionError: {0}", error);

            Session session = application.Session;
            session.ItemAdded += item => Console.WriteLine("ItemAdded: {0}", item.Name);
            session.ItemUpdated += item => Console.WriteLine("ItemUpdated: {0}", item.Name);
            session.ItemRemoved += item => Console.WriteLine("ItemRemoved: {0}", item.Name);
            session.ItemVersionAdded += (item, version) => Console.WriteLine("ItemVersionAdded: {0} {1}", item.Name, version.Name);
            session.ItemVersionUpdated += (item, version) => Console.WriteLine("ItemVersionUpdated: {0} {1}", item.Name, version.Name);
            session.ItemVersionRemoved += (item, version) => Console.WriteLine("ItemVersionRemoved: {0} {1}", item.Name, version.Name);
            session.ItemVersionProductUpdating += (item, version) => Console.WriteLine("ItemVersionProductUpdating: {0} {1}", item.Name, version.Name);

            application.LoadSession(int.Parse(args[0]), args[1], int.Parse(args[2]));
            application.LoadCurrentSession();

            Console.WriteLine("FeedStatus: {0}", application.FeedStatus);
            Console.WriteLine("Status: {0}", application.Status);
            Console.WriteLine("Session.ID: {0}", session.ID);
            Items items = session.Vector;
            for (int i = 0; i < items.Count; i++)
            {
                var item = (Item)items.GetAt(i);
                Console.WriteLine("Item {0}: {1}", item.Name, item.Status);
                for (int j = 0; j < item.Vector.Count; j++)
                {
                    var version = (Version)item.Vector.GetAt(j);
                    Console.WriteLine("  Version {0}: {1}", version.Name, version.Status);
                    foreach (Component component in version.Components)
                        Console.WriteLine("    Component {0}: {1}", component.Name, component.Type);
                }
            }

            string name = args[3];
            int type = int.Parse(args[4]);
            string reason;
            var validation = application.ValidateComponent(name, type, out reason);
            Console.WriteLine("ValidateComponent: {0} ({1})", validation, reason);
            Item found;
            Version foundVersion;
            var lookup = application.GetVersionFromComponent(name, type, out reason, out found, out foundVersion);
            Console.WriteLine("GetVersionFromComponent: {0} ({1}) {2} {3}", lookup, reason,
                found == null ? "-" : found.Name, foundVersion == null ? "-" : foundVersion.Name);

            application.Disconnect();
        }
    }
}
