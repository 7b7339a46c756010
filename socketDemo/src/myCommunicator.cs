/*
 * Frames text or bytes over either a Stream or a Socket, whichever the constructor received.
 * Sending encodes the payload as base64 and wraps it as <msg>body</msg>. Receiving reads one byte
 * at a time until the buffer ends in </msg>, then strips the tags and decodes the body. getMessage
 * and getBytes try the stream first, and sendMessage tries the socket first. A raw body of Quit is
 * returned as quit without decoding.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;



namespace socketDemo
{
  public class myCommunicator
  {
    /// <summary>
    /// Only one constructor sets each field. With the parameterless constructor both stay null, so
    /// reads return empty results and sends do nothing.
    /// </summary>
    Stream _s;
    Socket _sock = null;
    byte[] read=new byte[32];

    public myCommunicator()
    {

    }
    public myCommunicator(Socket s)
    {
      _sock = s;
    }
    public myCommunicator(Stream s)
    {
      _s = s;
    }

    //------------<Get a message from stream>--------------------

    public string getFromStream()
    {
      StringBuilder sb = new StringBuilder();
      byte[] b = new byte[1];
      char c = ' ';
      // This is six, the closing tag's length. After every appended byte, the last six buffered
      // characters are compared with it.
      int count = "</msg>".Length;
      while (true)
      {
        // read one byte at a time
        int iRet = _s.Read(b, 0, 1);
        // Read returns zero at end of stream, so a peer that closes mid-message raises an error
        // instead of looping forever.
        if (iRet <= 0)
          throw new EndOfStreamException("Connection closed before end of message");
        c = (char)b[0];
        sb.Append(c);
        int lenSB = sb.Length;
        bool bFound = false;
        // The comparison walks backwards: i = 0 checks the newest character against '>', and i = 5
        // checks six back against '<'. The first mismatch stops the check.
        for (int i = 0; i < count; ++i)
        {
          if (sb[lenSB - i - 1] != "</msg>"[count - i - 1])
          {
            bFound = false;
            break;
          }
          bFound = true;
        }
        if (bFound)
        {
          string temp = sb.ToString();
          // The first five characters are dropped on the assumption that they are the <msg>
          // opening tag written by sendMessage.
          temp = temp.Remove(0, "<msg>".Length);
          temp = temp.Replace("</msg>", "");
          // This compares the undecoded body, so it matches <msg>Quit</msg> written literally.
          // Base64 bodies from sendMessage are decoded instead.
          if (temp == "Quit")
            return "quit";
          // convert from base64 string to ascii
          byte[] decbuff = System.Convert.FromBase64String(temp);
          // Decoded bytes above 127 become '?' in the ASCII conversion.
          return System.Text.Encoding.ASCII.GetString(decbuff);
        }
      }
    }
    //------------<Get a message from socket>--------------------

    public string getFromSocket()
    {
      StringBuilder sb = new StringBuilder();
      byte[] b = new byte[1];
      char c = ' ';
      int count = "</msg>".Length;
      while (true)
      {
        // read one byte at a time
        int iRet = _sock.Receive(b, 0, 1, SocketFlags.None);
        // This has the same framing as getFromStream. Receive returns zero once the peer has shut
        // the connection down.
        if (iRet <= 0)
          throw new EndOfStreamException("Connection closed before end of message");
        c = (char)b[0];
        sb.Append(c);
        int lenSB = sb.Length;
        bool bFound = false;
        for (int i = 0; i < count; ++i)
        {
          if (sb[lenSB - i - 1] != "</msg>"[count - i - 1])
          {
            bFound = false;
            break;
          }
          bFound = true;
        }
        if (bFound)
        {
          string temp = sb.ToString();
          temp = temp.Remove(0, "<msg>".Length);
          temp = temp.Replace("</msg>", "");
          if (temp == "Quit")
            return "quit";
          // convert from base64 string to ascii
          byte[] decbuff = System.Convert.FromBase64String(temp);
          return System.Text.Encoding.ASCII.GetString(decbuff);
        }
      }
    }

    //------------<Get a message from socket or stream>--------------------

    public string getMessage()
    {
      // With neither field set, an empty string is returned without reading anything.
      if (_s != null)
      {
        return getFromStream();
      }
      else if (_sock != null)
      {
        return getFromSocket();
      }
      else
        return "";
    }
    //------------<Get a message from stream>--------------------

    public byte[] getBytesFromStream()
    {
      StringBuilder sb = new StringBuilder();
      byte[] b = new byte[1];
      char c = ' ';
      int count = "</msg>".Length;
      while (true)
      {
        // read one byte at a time
        int iRet = _s.Read(b, 0, 1);
        if (iRet <= 0)
          throw new EndOfStreamException("Connection closed before end of message");
        c = (char)b[0];
        sb.Append(c);
        int lenSB = sb.Length;
        bool bFound = false;
        for (int i = 0; i < count; ++i)
        {
          if (sb[lenSB - i - 1] != "</msg>"[count - i - 1])
          {
            bFound = false;
            break;
          }
          bFound = true;
        }
        if (bFound)
        {
          string temp = sb.ToString();
          temp = temp.Remove(0, "<msg>".Length);
          temp = temp.Replace("</msg>", "");
          // The decoded body is returned as raw bytes without ASCII conversion, so binary payloads
          // keep every value. Quit becomes the four ASCII bytes of quit.
          if (temp == "Quit")
            return System.Text.Encoding.ASCII.GetBytes("quit");
          // convert from base64 string to bytes
          return System.Convert.FromBase64String(temp);
        }
      }
    }
    //------------<Get a message from socket>--------------------

    public byte[] getBytesFromSocket()
    {
      StringBuilder sb = new StringBuilder();
      byte[] b = new byte[1];
      char c = ' ';
      int count = "</msg>".Length;
      while (true)
      {
        // read one byte at a time
        int iRet = _sock.Receive(b, 0, 1, SocketFlags.None);
        if (iRet <= 0)
          throw new EndOfStreamException("Connection closed before end of message");
        c = (char)b[0];
        sb.Append(c);
        int lenSB = sb.Length;
        bool bFound = false;
        for (int i = 0; i < count; ++i)
        {
          if (sb[lenSB - i - 1] != "</msg>"[count - i - 1])
          {
            bFound = false;
            break;
          }
          bFound = true;
        }
        if (bFound)
        {
          string temp = sb.ToString();
          temp = temp.Remove(0, "<msg>".Length);
          temp = temp.Replace("</msg>", "");
          if (temp == "Quit")
            return System.Text.Encoding.ASCII.GetBytes("quit");
          // convert from base64 string to bytes
          return System.Convert.FromBase64String(temp);
        }
      }
    }

    //------------<Get a message from socket or stream>--------------------

    public byte[] getBytes()
    {
      if (_s != null)
      {
        return getBytesFromStream();
      }
      else if (_sock != null)
      {
        return getBytesFromSocket();
      }
      else
        return System.Text.Encoding.ASCII.GetBytes("");
    }
    //----------------<Send a message>-------------------------

    public void sendMessage(string strMsg)
    {
      // For example, "wrapper" is seven ASCII bytes, which encode as d3JhcHBlcg==. It is sent as
      // <msg>d3JhcHBlcg==</msg>, 23 bytes in all.
      if (_sock != null)
      {
        // convert the message to base64 string.
        byte[] encbuff = Encoding.ASCII.GetBytes(strMsg);
        string temp = Convert.ToBase64String(encbuff);
        string temp2 = "<msg>" + temp + "</msg>";
        byte[] msg = Encoding.ASCII.GetBytes(temp2);
        _sock.Send(msg, msg.Length, SocketFlags.None);
      }
      else if (_s != null)
      {
        // convert the message to base64 string.
        byte[] encbuff = Encoding.ASCII.GetBytes(strMsg);
        string temp = Convert.ToBase64String(encbuff);
        string temp2 = "<msg>" + temp + "</msg>";
        byte[] msg = Encoding.ASCII.GetBytes(temp2);
        _s.Write(msg, 0, msg.Length);
      }
    }
    /// <summary>
    /// Base64 uses only letters, digits, +, / and =, so a body never contains the &lt; of the
    /// closing tag and the receiver's end-of-message search cannot stop early.
    /// </summary>
    public void sendMessage(byte[] bytes)
    {
      if (_sock != null)
      {
        // convert the message to base64 string.
        string temp = Convert.ToBase64String(bytes);
        string temp2 = "<msg>" + temp + "</msg>";
        byte[] msg = Encoding.ASCII.GetBytes(temp2);
        _sock.Send(msg, msg.Length, SocketFlags.None);
      }
      else if (_s != null)
      {
        // convert the message to base64 string.
        string temp = Convert.ToBase64String(bytes);
        string temp2 = "<msg>" + temp + "</msg>";
        byte[] msg = Encoding.ASCII.GetBytes(temp2);
        _s.Write(msg, 0, msg.Length);
      }
    }


  }
}
