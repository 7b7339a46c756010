using System;
using System.Collections.Generic;
using System.Threading;

namespace BelnoRia
{
  /// <summary>
  /// What a module needs of another to send it a message.
  /// </summary>
  public interface IMsgPass
  {
    void PostMessage(string msg);
  }

  /// <summary>
  /// Base of the executive and the plug-ins: each module has its own message queue, served by its
  /// own thread, and sends the answers of dispatch to the module registered with it.
  /// </summary>
  public abstract class AWrapper : IMsgPass
  {
    private Queue<string> queue_ = new Queue<string>();
    private IMsgPass target_;

    public abstract string name();
    /// <summary>
    /// Handles one message; a non-null answer goes to the registered module.
    /// </summary>
    protected abstract string dispatch(string msg);

    public void Register(IMsgPass target)
    {
      target_ = target;
    }
    public void start()
    {
      new Thread(run).Start();
    }
    public void PostMessage(string msg)
    {
      lock (queue_)
      {
        queue_.Enqueue(msg);
        Monitor.Pulse(queue_);
      }
    }
    public void PostRemoteMessage(string msg)
    {
      target_.PostMessage(msg);
    }
    /// <summary>
    /// Serves the queue until "&lt;msg&gt;quit&lt;/msg&gt;" arrives.
    /// </summary>
    private void run()
    {
      for (; ; )
      {
        string msg;
        lock (queue_)
        {
          while (queue_.Count == 0)
            Monitor.Wait(queue_);
          msg = queue_.Dequeue();
        }
        if (msg == "<msg>quit</msg>")
          return;
        string answer = dispatch(msg);
        if (answer != null)
          PostRemoteMessage(answer);
      }
    }
  }
}
