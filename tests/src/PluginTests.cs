/*
 * Runs each plug-in type on its own thread, registered with a Recorder, and checks which messages
 * draw an answer and that the quit message ends its loop.
 */
using System;
using System.Collections.Concurrent;
using BelnoRia;
using Xunit;

namespace tests
{
  public class PluginTests
  {
    /// <summary>
    /// The module a plug-in is registered with: it records what it is sent.
    /// </summary>
    class Recorder : IMsgPass
    {
      /// <summary>
      /// A blocking collection lets the test wait, with a timeout, for answers posted from the
      /// plug-in's thread.
      /// </summary>
      public BlockingCollection<string> got = new BlockingCollection<string>();
      public void PostMessage(string msg) { got.Add(msg); }
    }

    [Theory]
    [InlineData(typeof(wrapper))]
    [InlineData(typeof(wrapper2))]
    public void plugin_answers_a_message_not_a_reply_and_stops_at_quit(Type type)
    {
      var module = (AWrapper)Activator.CreateInstance(type);
      var recorder = new Recorder();
      module.Register(recorder);
      module.start();
      // Of these four, only the remote message should be answered, with "<msg>reply</msg>"; a
      // reply draws no answer, and nothing after quit is dispatched.
      module.PostMessage("<msg>reply</msg>");
      module.PostMessage("<msg>Remote message from d</msg>");
      module.PostMessage("<msg>quit</msg>");
      module.PostMessage("<msg>after quit</msg>");
      string answer;
      Assert.True(recorder.got.TryTake(out answer, 10000));
      Assert.Equal("<msg>reply</msg>", answer);
      Assert.False(recorder.got.TryTake(out answer, 1000));
    }
  }
}
