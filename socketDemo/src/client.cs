/*
 * Opens five TCP connections in turn to port 2048 on localhost. Each connection's stream is
 * wrapped in a myCommunicator, one base64-framed message is sent, and the client is closed before
 * the next connect. A socket failure ends the loop early. The program then waits for input before
 * exiting.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace socketDemo
{
  class Client
  {
    [STAThread]
    public static void Main(string[] args)
    {
      Console.Write("\n  Demonstrating Basic TCPClient Operation ");
      Console.Write("\n =========================================\n");

      byte[] read=new byte[32];
      
      string server="localhost";
      
      if(Dns.GetHostByName(server)==null)
      {
        Console.WriteLine("\n  Cannot find server: {0}\n\n",server);
        return;
      }
      try
      {
        for (int i = 0; i< 5 ;++i){
          TcpClient tcpClient=new TcpClient();

          tcpClient.Connect(server,2048);

          Stream s = tcpClient.GetStream();
          myCommunicator mc = new myCommunicator(s);

          // Iterations 0, 2 and 4 send "wrapper" and iterations 1 and 3 send "wrapper2".
          if (i%2 == 0)
            mc.sendMessage("wrapper");
          else
            mc.sendMessage("wrapper2");

          tcpClient.Close();
        }
      }
      catch(SocketException e)
      {
        Console.WriteLine(e.Message);
      }
      
      Console.WriteLine("\n\n  Press Return to exit");
      Console.Read();
    }
  }
}
