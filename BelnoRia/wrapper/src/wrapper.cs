/*
 * A wrapper subclass that logs every message it receives, along with its runtime type and instance
 * name.
 */
using System;
namespace BelnoRia
{
  public class wrapper : AWrapper
  {
    private string name_;
    public override string name()
    {
      return "wrapper";
    }
    public wrapper() { }
    public wrapper(string name)
    {
      name_ = name;
    }

        protected override string dispatch(string msg)
        {
            Type t = this.GetType();
            Console.Write("\n {0} instance {1} received {2}", t.Name, name_, msg);
            // Only this exact string returns null; any other text, even if it differs only by
            // whitespace or case, gets a reply.
            if (msg == "<msg>reply</msg>")
                return null;
            return "<msg>reply</msg>";
        }

    static void Main(string[] args)
    {
    }
  }
}
