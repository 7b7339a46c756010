using System;

namespace BelnoRia
{
    // wrapper2 inherits all public members of AWrapper and provides
    // its own implementation of dispatch
 
    public class wrapper2 : AWrapper
    {
      string name_;
      override public string name() { return "wrapper2"; }
      public wrapper2() {}
      public wrapper2(string name) { name_ = name; }
      override protected string dispatch(string msg)
      {
        // Runtime type, so a subclass would print its own name.
        Type type = this.GetType();
        Console.Write("\n {0} instance {1} received {2}",
          type.Name,name_, msg);
        // prevent infinite loops ...
        if(msg == "<msg>reply</msg>")
          return null;
        // Any message other than the exact reply string gets this fixed reply; returning null for
        // the reply itself keeps two wrapper2 instances from answering each other forever.
        return "<msg>reply</msg>";
      }
 
      static void Main(string[] args)
      {
       
      }
    } /* end of class wrapper2 */
}
