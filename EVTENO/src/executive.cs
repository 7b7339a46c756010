using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Collections.Generic;

namespace EVTENO
{
  using BelnoRia;

   class executive : AWrapper
   {
       /// <summary>
       /// Maps each module's name() to its instance and is shared by the accept loop and shutdown;
       /// Hashtable.Add throws if two modules report the same name.
       /// </summary>
       private static System.Collections.Hashtable callTable = new System.Collections.Hashtable();
       private string name_;
       public override string name() { return "executive"; }
       /// <summary>
       /// Takes the last segment of the working directory, lowercased: for /proj/bin/Debug that is
       /// "debug", so the result is "../..", otherwise ".". With no separator, LastIndexOf gives
       /// -1, so Remove(0, 0) keeps the whole path as the segment.
       /// </summary>
       public string GuessTestersParentDir()
       {
           string currDir = Directory.GetCurrentDirectory();
           int lastSlash = currDir.LastIndexOf(Path.DirectorySeparatorChar);
           string slastDir = currDir.Remove(0, lastSlash+1).ToLower();
           if (slastDir == "debug")
               return @"../..";
           else
               return ".";
       }
       public executive(string name)
       {
           name_ = name;
       }
       /// <summary>
       /// Logs each message, then answers any text other than the exact reply text with that reply
       /// text; the reply text itself gets null.
       /// </summary>
       protected override string dispatch(string msg)
       {
           System.Type t = this.GetType();
           Console.Write("\n {0} instance {1} received {2}", t.Name, name_, msg);

           if (msg == @"<msg>reply</msg>")
               return null;
           return @"<msg>reply</msg>";
       }
      static void Main(string[] args)
      {
        Console.Write("\n  demostrating message routing through remote executor");
        Console.Write("\n ======================================================");

        executive exec = new executive("d");
        exec.start();

        Console.Write("\n\n");
        string tstrDir = exec.GuessTestersParentDir()+@"/dll";
        string tstrFullPath = Path.GetFullPath(tstrDir);
        Console.Write(tstrFullPath);

        string[] files = Directory.GetFiles(tstrFullPath, "*.dll");

        List<System.Type> listOfObjectTypes = new List<Type>();

        foreach (string file in files)
        {
            Console.Write("\n loaded file" + file + "\n");
            Assembly dll = Assembly.LoadFile(file);
            foreach (Type t in dll.GetExportedTypes())
            {
                Console.Write(t.ToString() + "\n");
                // Only concrete classes deriving from AWrapper are kept, because
                // Activator.CreateInstance builds each one later and needs a public parameterless
                // constructor.
                if (t.IsClass && !t.IsAbstract && typeof(AWrapper).IsAssignableFrom(t))
                {
                    listOfObjectTypes.Add(t);
                }
            }
            Console.Write("\n no of elements in list is :{0}\n",listOfObjectTypes.Count);
        }
        foreach (Type t in listOfObjectTypes)
        {
            AWrapper v = (AWrapper)Activator.CreateInstance(t);
            v.Register(exec);
            v.start();
            Console.Write("\nname of the calleeeee {0}\n", v.name());
            callTable.Add(v.name(), v);

        }
        try
        {
            TcpListener listener = new TcpListener(IPAddress.Parse("127.0.0.1"), 2048);
            listener.Start();
            Console.WriteLine("  Waiting for clients to connect");
            Console.WriteLine("  Press Ctrl+c to Quit...");
            while (true)
            {
                // Each connection carries exactly one request: the finally block closes the socket
                // right after reading, even on continue, so nothing is sent back to the client.
                Socket s = listener.AcceptSocket();
                myCommunicator comm = new myCommunicator(s);
                string callMsg;
                // A request that breaks off or is no frame is dropped, and the next client is served.
                try
                {
                    callMsg = comm.getMessage();
                }
                catch (Exception ex) when (ex is EndOfStreamException || ex is FormatException || ex is SocketException)
                {
                    Console.Write("\n  request dropped: {0}", ex.Message);
                    continue;
                }
                finally
                {
                    s.Close();
                }
                Console.Write("\n" + callMsg);
                // The client's first message is taken as a module name; an unknown name yields
                // null from the Hashtable, and the request is dropped.
                AWrapper v = (AWrapper)callTable[callMsg];
                if (v == null)
                {
                    Console.Write("\n  no module named {0}", callMsg);
                    continue;
                }
                // The module is registered with the executive right before the post, as is done
                // for every module at shutdown.
                exec.Register(v);
                exec.PostRemoteMessage("<msg>Remote message from d</msg>");
            }
        }
        catch (SocketException ex)
        {
            // Socket errors other than a port in use are printed, then leave the loop and go on to
            // shutdown.
            if (ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
            {
                Console.WriteLine("\n  Connection to this port failed.");
                Console.WriteLine("\n  Another server is listening on this port.\n\n");
            }
            else
                Console.WriteLine("\n  " + ex.Message);
        }
        // Reached only after the accept loop has left through a SocketException; each module is
        // registered in turn and sent quit, and the executive quits last.
        foreach (var item in callTable.Values)
        {
            AWrapper v = (AWrapper)item;
            exec.Register(v);
            exec.PostRemoteMessage("<msg>quit</msg>");
        }
        exec.PostMessage("<msg>quit</msg>");
      }
   }
}
