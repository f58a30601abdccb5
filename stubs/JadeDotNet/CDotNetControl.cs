// Stand-in for the JADE application's own .NET control host, which loads CWPFControl. It is not
// rebuilt here: part 002 builds against this, and only the members it calls are declared.
using System;
using System.Windows;

namespace JadeDotNet
{
  public class CDotNetControl
  {
    /// <summary>Calls the JADE method recorded for an event of sender.</summary>
    public virtual void ProcessEvent(string methodName, object sender, EventArgs e)
    {
    }

    /// <summary>Takes the named element that a mouse-wheel event is passed on to.</summary>
    public virtual void SendLogicalWithName(FrameworkElement element)
    {
    }
  }
}
