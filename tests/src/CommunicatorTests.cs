/*
 * Checks the two message framings in both directions: the executive's communicator over a
 * MemoryStream and over a loopback socket pair, and the client's over a MemoryStream. Text and
 * bytes written by one communicator must come back in order from a fresh one, and an input that
 * ends inside a frame must raise EndOfStreamException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace tests
{
  public class CommunicatorTests
  {
    static byte[] payload = { 0, 60, 200, 255 };

    [Fact]
    public void executive_frames_round_trip_over_a_stream_and_a_socket()
    {
      var stream = new MemoryStream();
      var writer = new EVTENO.myCommunicator(stream);
      writer.sendMessage("wrapper2");
      writer.sendMessage(payload);
      // Rewinding is needed because the reader shares the writer's stream and would otherwise
      // start at its end.
      stream.Position = 0;
      var reader = new EVTENO.myCommunicator(stream);
      Assert.Equal("wrapper2", reader.getMessage());
      Assert.Equal(payload, reader.getBytes());

      // Port 0 lets the system pick a free port, read back from LocalEndpoint when connecting.
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      using (var client = new TcpClient())
      {
        client.Connect((IPEndPoint)listener.LocalEndpoint);
        using (Socket server = listener.AcceptSocket())
        {
          // Both frames are sent before the reader exists; the socket buffers them until they are
          // read.
          writer = new EVTENO.myCommunicator(client.Client);
          writer.sendMessage("wrapper");
          writer.sendMessage(payload);
          reader = new EVTENO.myCommunicator(server);
          Assert.Equal("wrapper", reader.getMessage());
          Assert.Equal(payload, reader.getBytes());
        }
      }
      listener.Stop();
    }

    [Fact]
    public void executive_reads_Quit_unencoded_nothing_without_an_endpoint_and_throws_on_a_cut_frame()
    {
      var quit = new MemoryStream(Encoding.ASCII.GetBytes("<msg>Quit</msg>"));
      // The raw, unencoded quit text reads back lowercased as "quit".
      Assert.Equal("quit", new EVTENO.myCommunicator(quit).getMessage());
      Assert.Equal("", new EVTENO.myCommunicator().getMessage());
      Assert.Empty(new EVTENO.myCommunicator().getBytes());
      // The read runs as a task so a blocking read cannot hang the test; Wait rethrows its failure
      // wrapped in an AggregateException.
      var cut = Task.Run(() => new EVTENO.myCommunicator(new MemoryStream(Encoding.ASCII.GetBytes("<msg>d3Jh"))).getMessage());
      Assert.IsType<EndOfStreamException>(Assert.Throws<AggregateException>(() => cut.Wait(5000)).InnerException);
    }

    [Fact]
    public void client_frames_round_trip_and_a_cut_frame_throws()
    {
      var stream = new MemoryStream();
      new socketDemo.myCommunicator(stream).sendMessage("wrapper");
      stream.Position = 0;
      Assert.Equal("wrapper", new socketDemo.myCommunicator(stream).getMessage());
      var cut = new MemoryStream(Encoding.ASCII.GetBytes("<msg>d3Jh"));
      Assert.Throws<EndOfStreamException>(() => new socketDemo.myCommunicator(cut).getMessage());
    }
  }
}
