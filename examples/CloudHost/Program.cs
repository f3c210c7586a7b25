/*
 * Host example for the cloud-storage plug-ins, doing the suite's part: there is no COM here, so it
 * loads the plug-in assembly from the path given, creates the class that carries the ProgId given,
 * and calls the plug-in's interfaces late-bound by method name, as the suite does through IDispatch.
 *   mono CloudHost.exe <plug-in.dll> <ProgId>      then one command a line on standard input:
 *   open | account | close | exists P | cd P | ls | mkdir P | rename P NEWNAME | rm P
 *   put LOCALFILE P [ID] | get P LOCALFILE           (P starting with "/" is put under GetRootURL;
 *   ID: the target folder or file id where the plug-in takes one, as 001 does; ls shows the ids)
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CloudHost
{
    static class Program
    {
        static object main;

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CloudHost <plug-in.dll> <ProgId>");
                return 1;
            }
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            Type type = assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == args[1]);
            if (type == null)
            {
                Console.Error.WriteLine("no class with ProgId " + args[1]);
                return 1;
            }
            main = Activator.CreateInstance(type);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    Run(words);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
            return 0;
        }

        static void Run(string[] w)
        {
            switch (w[0])
            {
                case "open":
                    object opened = Call(main, "Open");
                    // 001 and 002 report a code (GetErrorCode), 008 a message (GetLastErrorMessage).
                    string error = main.GetType().GetMethod("GetErrorCode") != null ? "GetErrorCode" : "GetLastErrorMessage";
                    Console.WriteLine("open: {0} ({1})", opened, Call(main, error));
                    break;
                case "account":
                    Console.WriteLine("account: {0}", Call(main, "GetAccountEMail"));
                    break;
                case "close":
                    Call(main, "Close");
                    Console.WriteLine("closed");
                    break;
                case "exists":
                    Console.WriteLine("exists: {0}", Call(main, "IsExist", Url(w[1])));
                    break;
                case "cd":
                    object item = Call(Current(), "SetCurrentPath", Url(w[1]));
                    Console.WriteLine("cd: {0}", item == null ? "(none)" : Call(item, "GetPath"));
                    break;
                case "ls":
                    object current = Current();
                    int count = (int)Call(current, "GetItemCount");
                    for (int i = 0; i < count; i++)
                    {
                        object it = Call(current, "GetItemAt", i);
                        Console.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}{5}", (bool)Call(it, "IsFile") ? "file" : "dir",
                            Call(it, "GetSize"), Call(it, "GetLastModifiedTime"), Call(it, "GetName"), Call(it, "GetPath"),
                            it.GetType().GetMethod("GetFileId") != null ? "\t" + Call(it, "GetFileId") : "");
                    }
                    Console.WriteLine("ls: {0} items in {1}", count, Call(current, "GetCurrentPath"));
                    break;
                case "mkdir":
                    Console.WriteLine("mkdir: {0}", Call(Current(), "CreateFolder", Url(w[1])));
                    break;
                case "rename":
                    Console.WriteLine("rename: {0}", Call(Current(), "Rename", Url(w[1]), w[2]));
                    break;
                case "rm":
                    Console.WriteLine("rm: {0}", Call(Current(), "Delete", Url(w[1])));
                    break;
                case "put":
                    Console.WriteLine("put: {0}", Call(Call(main, "GetFileTransfer"), "Upload", Path.GetFullPath(w[1]), w.Length > 3 ? w[3] : "", Url(w[2]), true));
                    break;
                case "get":
                    Console.WriteLine("get: {0}", Call(Call(main, "GetFileTransfer"), "Download", Url(w[1]), Path.GetFullPath(w[2]), true));
                    break;
                default:
                    Console.WriteLine("unknown command: " + w[0]);
                    break;
            }
        }

        static object Current()
        {
            object current = Call(main, "GetCurrent");
            if (current == null)
                throw new InvalidOperationException("not open");
            return current;
        }

        static string Url(string path)
        {
            return path.StartsWith("/") ? ((string)Call(main, "GetRootURL")).TrimEnd('/') + path : path;
        }

        // Late binding by name through the COM-visible interfaces the object implements.
        static object Call(object target, string name, params object[] args)
        {
            MethodInfo method = target.GetType().GetInterfaces()
                .Select(i => i.GetMethod(name))
                .FirstOrDefault(m => m != null && m.GetParameters().Length == args.Length);
            if (method == null)
                throw new MissingMethodException(target.GetType().Name, name);
            object[] converted = method.GetParameters()
                .Select((p, i) => Convert.ChangeType(args[i], p.ParameterType)).ToArray();
            return method.Invoke(target, converted);
        }
    }
}
