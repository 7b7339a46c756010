   /*
    * Frames messages over a Socket or a Stream. sendMessage Base64-encodes text or raw bytes and
    * wraps the result in <msg>...</msg>, while the get methods read one byte at a time until the
    * text ends with </msg>, then strip the tags and Base64-decode the body. getMessage and
    * getBytes try the stream first, then the socket, and return empty data when neither was given.
    * A bare body of Quit skips decoding and comes back as quit. The string readers turn the
    * decoded bytes into ASCII text; the byte readers return them unchanged.
    */
   using System;
   using System.IO;
   using System.Net.Sockets;
   using System.Text;

   namespace EVTENO {
      public class myCommunicator
      {
          /// <summary>
          /// Each constructor sets at most one of _s and _sock; the parameterless one sets neither,
          /// so sends do nothing and getMessage and getBytes return empty data.
          /// </summary>
          private Stream _s = null;
          private Socket _sock = null;
          private byte[] read = new byte[32];
          public myCommunicator() { }

          public myCommunicator(Socket s)
          {
              _sock = s;
          }

          public myCommunicator(Stream s)
          {
              _s = s;
          }

          /// <summary>
          /// Reads from the Stream; it blocks until the bytes received so far end with "&lt;/msg&gt;".
          /// </summary>
          public string getFromStream()/* get an XML formatted string */
          {
              StringBuilder strBuilder = new StringBuilder();
              // A one-byte buffer means one read per byte, so the reader never consumes bytes past
              // the closing tag, and a following message on the same connection stays unread.
              byte[] data = new byte[1];
              // accumulate incoming bytes one at a time
              char ch = ' ';
              // Base64 text uses only letters, digits, +, / and =, so an encoded body can never
              // contain </msg>, and the first match always marks the end of the frame.
              int len = "</msg>".Length;
              // The loop exits only on a matched closing tag; a connection that closes before it
              // throws EndOfStreamException.
              for (; ; )
              {
                  int cnt = _s.Read(data, 0, 1);
                  if (cnt <= 0)
                      throw new EndOfStreamException("Connection closed before end of message");
                  // Each byte becomes one char with the same value, so the builder holds the raw
                  // frame text.
                  ch = (char)data[0];
                  strBuilder.Append(ch);
                  int n = strBuilder.Length;
                  bool match = false;
                  // Walks the builder's last six chars and "</msg>" from the end backwards,
                  // stopping at the first mismatch; match is true only when all six agree.
                  for (int i = 0; i < len; ++i)
                  {
                      if (strBuilder[n - i - 1] != "</msg>"[len - i - 1])
                      {
                          match = false;
                          break;
                      }
                      else
                          match = true;
                  }
                  if (match)
                  {
                      String temp = strBuilder.ToString();
                      // Remove(0, 5) drops the first five characters, whatever they are, and
                      // Replace then deletes the closing tag. For "<msg>YWJj</msg>" the body is
                      // "YWJj", which decodes to the bytes of "abc".
                      temp = temp.Remove(0, 5);
                      temp = temp.Replace("</msg>", "");
                      // The body is compared with Quit before decoding, so that exact body returns
                      // quit and never reaches FromBase64String.
                      if (temp == "Quit")
                      {
                          return "quit";
                      }
                      // A body that is not valid Base64 throws FormatException, which the
                      // executive's accept loop catches.
                      byte[] buffer = Convert.FromBase64String(temp);
                      // Encoding.ASCII turns any byte above 127 into '?'.
                      return Encoding.ASCII.GetString(buffer);
                  }
              }
          }

          /// <summary>
          /// Reads from the Socket; it is otherwise the same as getFromStream.
          /// </summary>
          public string getFromSocket()/* get an XML formatted string */
          {
              StringBuilder strBuilder = new StringBuilder();
              byte[] data = new byte[1];
              // accumulate incoming bytes one at a time
              char ch = ' ';
              int len = "</msg>".Length;
              for (; ; )
              {
                  // Receive blocks until at least one byte arrives; a return of 0 means the peer
                  // closed its side.
                  int cnt = _sock.Receive(data, 0, 1, SocketFlags.None);
                  if (cnt <= 0)
                      throw new EndOfStreamException("Connection closed before end of message");
                  ch = (char)data[0];
                  strBuilder.Append(ch);
                  int n = strBuilder.Length;
                  bool match = false;
                  for (int i = 0; i < len; ++i)
                  {
                      if (strBuilder[n - i - 1] != "</msg>"[len - i - 1])
                      {
                          match = false;
                          break;
                      }
                      else
                          match = true;
                  }
                  if (match)
                  {
                      string temp = strBuilder.ToString();
                      temp = temp.Remove(0, 5);
                      temp = temp.Replace("</msg>", "");
                      if (temp == "Quit")
                      {
                          return "quit";
                      }
                      byte[] buffer = Convert.FromBase64String(temp);
                      return Encoding.ASCII.GetString(buffer);
                  }
              }
          }

          /// <summary>
          /// The stream is checked before the socket; with neither set, an empty string is returned
          /// and nothing is read.
          /// </summary>
          public string getMessage()
          {
              if (_s != null)
              {
                  return this.getFromStream();
              }
              if (_sock != null)
              {
                  return this.getFromSocket();
              }
              return "";
          }

          /// <summary>
          /// Same framing as getFromStream, but returns the decoded bytes without converting them
          /// to ASCII.
          /// </summary>
          public byte[] getBytesFromStream()/* get the bytes of an XML formatted message */
          {
              StringBuilder strBuilder = new StringBuilder();
              byte[] data = new byte[1];
              // accumulate incoming bytes one at a time
              char ch = ' ';
              int len = "</msg>".Length;
              for (; ; )
              {
                  int cnt = _s.Read(data, 0, 1);
                  if (cnt <= 0)
                      throw new EndOfStreamException("Connection closed before end of message");
                  ch = (char)data[0];
                  strBuilder.Append(ch);
                  int n = strBuilder.Length;
                  bool match = false;
                  for (int i = 0; i < len; ++i)
                  {
                      if (strBuilder[n - i - 1] != "</msg>"[len - i - 1])
                      {
                          match = false;
                          break;
                      }
                      else
                          match = true;
                  }
                  if (match)
                  {
                      String temp = strBuilder.ToString();
                      temp = temp.Remove(0, 5);
                      temp = temp.Replace("</msg>", "");
                      // Quit comes back here as the ASCII bytes of quit, not as text.
                      if (temp == "Quit")
                          return Encoding.ASCII.GetBytes("quit");
                      // Unlike getFromStream, the decoded bytes are returned as they are, so byte
                      // values above 127 come through.
                      return Convert.FromBase64String(temp);
                  }
              }
          }

          public byte[] getBytesFromSocket()/* get the bytes of an XML formatted message */
          {
              StringBuilder strBuilder = new StringBuilder();
              byte[] data = new byte[1];
              // accumulate incoming bytes one at a time
              char ch = ' ';
              int len = "</msg>".Length;
              for (; ; )
              {
                  int cnt = _sock.Receive(data, 0, 1, SocketFlags.None);
                  if (cnt <= 0)
                      throw new EndOfStreamException("Connection closed before end of message");
                  ch = (char)data[0];
                  strBuilder.Append(ch);
                  int n = strBuilder.Length;
                  bool match = false;
                  for (int i = 0; i < len; ++i)
                  {
                      if (strBuilder[n - i - 1] != "</msg>"[len - i - 1])
                      {
                          match = false;
                          break;
                      }
                      else
                          match = true;
                  }
                  if (match)
                  {
                      string temp = strBuilder.ToString();
                      temp = temp.Remove(0, 5);
                      temp = temp.Replace("</msg>", "");
                      if (temp == "Quit")
                          return Encoding.ASCII.GetBytes("quit");
                      return Convert.FromBase64String(temp);
                  }
              }
          }

          /// <summary>
          /// Same choice order as getMessage; with neither source set, an empty byte array is
          /// returned.
          /// </summary>
          public byte[] getBytes()
          {
              if (_s != null)
              {
                  return this.getBytesFromStream();
              }
              if (_sock != null)
              {
                  return this.getBytesFromSocket();
              }
              return Encoding.ASCII.GetBytes("");
          }

          /// <summary>
          /// Prefers the socket over the stream, the reverse of the order the get methods use; with
          /// neither set, nothing is sent. For "abc", the ASCII bytes become "YWJj", and
          /// "&lt;msg&gt;YWJj&lt;/msg&gt;" goes out in one call. Characters above 127 become '?'
          /// before encoding.
          /// </summary>
          public void sendMessage(string strMsg)
          {
              if (_sock != null)
              {
                  byte[] buffer = Encoding.ASCII.GetBytes(strMsg);
                  string base64str = Convert.ToBase64String(buffer);
                  String temp = "<msg>" + base64str + "</msg>";
                  byte[] bMsg = Encoding.ASCII.GetBytes(temp);
                  _sock.Send(bMsg, bMsg.Length, SocketFlags.None);
              }
              else
              {
                  if (_s != null)
                  {
                      byte[] buffer = Encoding.ASCII.GetBytes(strMsg);
                      string base64str = Convert.ToBase64String(buffer);
                      String temp = "<msg>" + base64str + "</msg>";
                      byte[] bMsg = Encoding.ASCII.GetBytes(temp);
                      _s.Write(bMsg, 0, bMsg.Length);
                  }
              }
          }

          /// <summary>
          /// The bytes are Base64-encoded as they are, with no ASCII step, so any byte value comes
          /// back unchanged from getBytes.
          /// </summary>
          public void sendMessage(byte[] bytes)
          {
              if (_sock != null)
              {
                  string base64str = Convert.ToBase64String(bytes);
                  string temp = "<msg>" + base64str + "</msg>";
                  byte[] bMsg = Encoding.ASCII.GetBytes(temp);
                  _sock.Send(bMsg, bMsg.Length, SocketFlags.None);
              }
              else
              {
                  if (_s != null)
                  {
                      string base64str = Convert.ToBase64String(bytes);
                      string temp = "<msg>" + base64str + "</msg>";
                      byte[] bMsg = Encoding.ASCII.GetBytes(temp);
                      _s.Write(bMsg, 0, bMsg.Length);
                  }
              }
 
          }
      }
   }
