// Stand-in for a Jira Server: runs the in-memory server until killed.
// Usage: JiraServer.exe --port N [--user name:password]... [--project KEY]...
using System;
using System.Collections.Generic;
using System.Threading;

namespace JiraServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 0;
            List<string> users = new List<string>(), projects = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--user")
                    users.Add(args[i + 1]);
                else if (args[i] == "--project")
                    projects.Add(args[i + 1]);
            }
            Server server = new Server(port, users, projects);
            server.Start();
            Console.WriteLine("Jira stand-in listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
