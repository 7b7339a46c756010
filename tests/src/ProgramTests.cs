/*
 * Starts the built executive and client under mono and checks what they print and send. Mono
 * collects their standard output on a background thread, and waitFor polls that text. Against the
 * executive the test acts as client, sending frames with EVTENO.myCommunicator; against the client
 * it listens on the port and reads each request.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace tests
{
  /// <summary>
  /// The built programs under mono, started in their own folders as the README starts them. Each
  /// test here uses 127.0.0.1:2048, so they stay in one class and never run at the same time.
  /// </summary>
  public class ProgramTests
  {
    class Mono : IDisposable
    {
      public Process p;
      StringBuilder out_ = new StringBuilder();
      public Mono(string dir, string exe)
      {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up from the test's own folder until one holding EVTENO is found, so the programs
        // are found wherever the tests are built.
        while (!Directory.Exists(Path.Combine(root, "EVTENO")))
          root = Path.GetDirectoryName(root.TrimEnd('/'));
        var info = new ProcessStartInfo("mono", exe);
        info.WorkingDirectory = Path.Combine(root, dir);
        info.UseShellExecute = false;
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        p = Process.Start(info);
        // With input closed, a program waiting for Return reads end of input and ends instead of
        // blocking.
        p.StandardInput.Close();
        // Output is read one character at a time, so text without a line end is seen; the lock
        // guards the buffer against output().
        new Thread(() => { int c; while ((c = p.StandardOutput.Read()) >= 0) lock (out_) out_.Append((char)c); }).Start();
      }
      public string output() { lock (out_) return out_.ToString(); }
      public void waitFor(string text, int times = 1)
      {
        // Polls up to 200 times at 100 ms, about 20 seconds; text that occurs twice splits the
        // output into 3 pieces, more than times=2.
        for (int i = 0; i < 200; ++i, Thread.Sleep(100))
          if (output().Split(new[] { text }, StringSplitOptions.None).Length > times) return;
        // If the text never appeared this fails showing the whole output; otherwise it appeared
        // too few times.
        Assert.Contains(text, output());
        Assert.Fail("fewer than " + times + " times: " + text);
      }
      /// <summary>
      /// Waiting for exit after the kill frees port 2048 before the next test.
      /// </summary>
      public void Dispose() { if (!p.HasExited) p.Kill(); p.WaitForExit(); }
    }

    [Fact]
    public void executive_loads_the_plugins_routes_each_request_and_drops_bad_ones()
    {
      using (var run = new Mono("EVTENO/bin/Debug", "executive.exe"))
      {
        run.waitFor("Waiting for clients to connect");
        // Each loaded plug-in prints its name once the executive has loaded it.
        Assert.Contains("name of the calleeeee wrapper\n", run.output());
        Assert.Contains("name of the calleeeee wrapper2\n", run.output());
        // A frame cut off, one that is no Base64 and an unknown name are dropped; the server goes on.
        foreach (string bad in new[] { "<msg>d3Jh", "<msg>*</msg>", "<msg>d3JhcHBlcjM=</msg>" })
          using (var client = new TcpClient("127.0.0.1", 2048))
            client.GetStream().Write(Encoding.ASCII.GetBytes(bad), 0, bad.Length);
        // Each valid request uses its own connection, as the bad ones did.
        foreach (string name in new[] { "wrapper2", "wrapper" })
          using (var client = new TcpClient("127.0.0.1", 2048))
            new EVTENO.myCommunicator(client.GetStream()).sendMessage(name);
        run.waitFor(" wrapper2 instance  received <msg>Remote message from d</msg>");
        run.waitFor(" wrapper instance  received <msg>Remote message from d</msg>");
        // Two replies are awaited, one from each plug-in.
        run.waitFor("executive instance d received <msg>reply</msg>", 2);
      }
    }

    [Fact]
    public void executive_on_a_taken_port_says_so_and_ends()
    {
      // Holding port 2048 first makes the executive's own listen fail.
      var holder = new TcpListener(IPAddress.Loopback, 2048);
      holder.Start();
      try
      {
        using (var run = new Mono("EVTENO/bin/Debug", "executive.exe"))
        {
          // The executive must end on its own within 20 seconds.
          Assert.True(run.p.WaitForExit(20000));
          run.waitFor("Another server is listening on this port.");
        }
      }
      finally { holder.Stop(); }
    }

    [Fact]
    public void client_sends_its_five_requests()
    {
      // The test plays the server the client connects to.
      var listener = new TcpListener(IPAddress.Loopback, 2048);
      listener.Start();
      try
      {
        using (var run = new Mono("socketDemo/bin/Debug", "client.exe"))
        {
          foreach (string name in new[] { "wrapper", "wrapper2", "wrapper", "wrapper2", "wrapper" })
          {
            // Each of the five requests arrives on a new connection and must carry the expected
            // name, in this order.
            var accept = listener.AcceptSocketAsync();
            Assert.True(accept.Wait(20000));
            using (Socket s = accept.Result)
              Assert.Equal(name, new EVTENO.myCommunicator(s).getMessage());
          }
          Assert.True(run.p.WaitForExit(20000));
          run.waitFor("Press Return to exit");
        }
      }
      finally { listener.Stop(); }
    }

    [Fact]
    public void client_with_no_server_prints_the_error_and_ends()
    {
      // No one listens on 2048 here, so the client's connect fails.
      using (var run = new Mono("socketDemo/bin/Debug", "client.exe"))
      {
        Assert.True(run.p.WaitForExit(20000));
        run.waitFor("Connection refused");
      }
    }
  }
}
