using System;
using System.Collections.Generic;
using System.Windows;

public partial class CWPFControl
{
  /// <summary>
  /// Hands an event to the hosted JADE control with the method recorded for its sender (and, for a
  /// routed event, its event name). Nothing happens with no hosted control or nothing recorded.
  /// </summary>
  public void ProcessEvent(object sender, EventArgs e)
  {
    if (m_hostedCtrl == null || m_eventSourceList == null)
      return;
    string eventName = (e as RoutedEventArgs)?.RoutedEvent?.Name;
    for (int index = 0; index < m_eventSourceList.Count; index++)
    {
      if (m_eventSourceList[index] == sender && (eventName == null || m_eventNameList[index] == eventName))
      {
        m_hostedCtrl.ProcessEvent(m_methodList[index], sender, e);
        return;
      }
    }
  }

  /// <summary>
  /// Finds the nearest named logical element of source and passes it to the hosted control.
  /// </summary>
  public FrameworkElement SendLogicalWithName(object source)
  {
    FrameworkElement element = Module1.FindLogicalWithName(source);
    if (element != null && m_hostedCtrl != null)
      m_hostedCtrl.SendLogicalWithName(element);
    return element;
  }

  /// <summary>
  /// Hooks GeneralEventHandler to the named event of source and records the JADE method to call,
  /// in the four lists that ProcessEvent reads and DestroyWindow unhooks. False when source has
  /// no such event.
  /// </summary>
  public bool AddEventHandler(FrameworkElement source, string eventName, string methodName)
  {
    var eventInfo = source.GetType().GetEvent(eventName);
    if (eventInfo == null)
      return false;
    var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, GetType().GetMethod(nameof(GeneralEventHandler)));
    eventInfo.AddEventHandler(source, handler);
    (m_eventSourceList ??= new List<FrameworkElement>()).Add(source);
    (m_eventNameList ??= new List<string>()).Add(eventName);
    (m_methodList ??= new List<string>()).Add(methodName);
    (m_delegateList ??= new List<Delegate>()).Add(handler);
    return true;
  }
}
