/*
 * A DockPanel that hosts WPF content, tagged with an integer id. It reads, sets or calls members
 * of that content by following a chain of names through reflection. Events raised by child
 * elements are passed up to the nearest enclosing CWPFControl, and the event subscriptions it
 * records are removed when it is torn down. CWPFSafeHandle wraps a raw handle without owning or
 * releasing it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.Reflection.Emit;
using System.ComponentModel.Design;
using JadeDotNet;

public partial class CWPFControl
: DockPanel
{

int	m_jadeId;
Control	m_lastFocus = null;
/// <summary>
/// These four lists are parallel: the entries at one index give the source element, event name,
/// method name and delegate of one subscription. DestroyWindow depends on them staying the same
/// length.
/// </summary>
List<FrameworkElement>	m_eventSourceList;
List<string>			m_eventNameList;
List<string>			m_methodList;
List<Delegate>			m_delegateList;
JadeDotNet.CDotNetControl m_hostedCtrl;
bool m_designMode = false;
public DesignSurface m_surface = null;
public System.ComponentModel.Design.Serialization.DesignerLoader m_loader = null;

public unsafe bool AccessXamlMembers(string name, object source,
                              object[] @params, int nextIndx,
                              object setVal,
                              DskParam *pRetn, int *result,
                              string *failedItem)
{
    PropertyInfo    propItem = null;
    MethodInfo      methItem = null;
    MethodInfo      selectedMethod = null;
    ParameterInfo[] methParams=null;
    ParameterInfo[] propParams=null;
    object          resultItem = null;
    FrameworkElement srcUIElemt = null;
    object[]        methodParams;
    MethodInfo[]    methodAr=null;
    int             nParams;
    bool    foundMeth;

    resultItem = null;

    propItem = source.GetType().GetProperty(name);
    if (propItem != null)
    {
        // Only the last name in the chain is assigned. Any earlier property is read and then
        // walked into.
        if (setVal != null &&
            (@params == null || nextIndx >= @params.Length))
        {
            propItem.SetValue(source, setVal, null);
            return true;
        }
        resultItem = propItem.GetValue(source, null);
        // A null value in the middle of the chain writes 14250. A null value at its end returns
        // true and writes nothing to pRetn.
        if (resultItem == null)
        {
            if (@params != null &&
                nextIndx < @params.Length)
            {
                *result = 14250;
                *failedItem = name;
            }
            return true;
        }
    }

    if (resultItem == null)
    {
        selectedMethod = null;
        foundMeth = false;
        nParams = 0;

        try {
            // GetMethod throws AmbiguousMatchException when overloads share the name, and
            // foundMeth marks that case. Any other exception leaves selectedMethod null.
            selectedMethod = source.GetType().GetMethod(name);
        }
        catch (Exception excp) {
            if (excp.GetType() == typeof(System.Reflection.AmbiguousMatchException))
                foundMeth = true;
        }

        if (foundMeth)  /* Ambiguous match but multiple methods found */
        {
            // Takes the first overload, in GetMethods order, whose parameters all accept the next
            // items. For example, with items {"Foo", 3, "Bar"} and nextIndx 1, Foo(int) accepts 3,
            // and "Bar" after it is a string, so nParams becomes 1.
            methodAr = source.GetType().GetMethods();
            for (int indx = 0; indx < methodAr.Length; indx++)
            {
                methItem = methodAr[indx];
                if (methItem.Name != name)
                    continue;
                methParams = methItem.GetParameters();
                int match=0;
                for (int indp = 0; indp < methParams.Length; indp++)
                {
                    if (@params == null || (nextIndx + indp) >= @params.Length)
                        break;
                    if (!Module1.CanConvertFrom(@params[nextIndx + indp].GetType(), methParams[indp].ParameterType))
                        break;
                    match = match+1;
                }
                // A zero-parameter overload matches on any input. When arguments remain and the
                // item after its arguments is not a string, the overload is skipped, because that
                // value could not serve as the next member name.
                if (match == methParams.Length) 
                {
                    /* Ensure type matches if string param */
                    if (@params != null && nextIndx + methParams.Length < @params.Length &&
                        @params[nextIndx + methParams.Length].GetType() != typeof(string)) 
                        continue;
                    selectedMethod = methItem;
                    nParams = methParams.Length;
                    break;
                }
                else
                    continue;
            }
        }

        // Applies the same conversion check to the single method found. If any parameter is left
        // unmatched, the method is dropped.
        if (selectedMethod != null && !foundMeth)
        {
            propParams = selectedMethod.GetParameters();
            int match=0;
            for (int indp = 0; indp < propParams.Length; indp++)
            {
                if (@params == null || (nextIndx + indp) >= @params.Length)
                    break;
                if (!Module1.CanConvertFrom(@params[nextIndx + indp].GetType(), propParams[indp].ParameterType))
                    break;
                match = match+1;
            }

            if (match == propParams.Length)
                nParams = propParams.Length;
            else
                selectedMethod = null;
        }

        if (selectedMethod != null)
        {
            methodParams = null;
            if (nParams > 0)
            {
                methodParams = new object[nParams];
                for (int indp = 0; indp < nParams; indp++)
                {
                    methodParams.SetValue(@params[nextIndx+indp], indp);
                }

                // Moves past the arguments so that nextIndx points at the next member name, if
                // there is one.
                nextIndx = nextIndx + nParams;
            }

            // A value cannot be assigned to a method itself, so a set needs at least one more name
            // after the call. Otherwise it writes 14251.
            if (setVal != null)
            {
                if (@params == null || nextIndx >= @params.Length)
                {
                    *result = 14251;
                    *failedItem = name;
                    return true;
                }
            }

            /* Ensure type matches if some params but if string param */
            if (@params == null || nextIndx >= @params.Length ||
                @params[nextIndx].GetType() == typeof(string)) 
            {
                resultItem = selectedMethod.Invoke(source, methodParams);

                if (resultItem == null)
                {
                    if (@params != null &&
                        nextIndx < @params.Length)
                    {
                        *result = 14250;
                        *failedItem = name;
                    }
                    return true;
                }
            }
        }
    }

    if (resultItem != null)
    {
        // The chain ends here, so the value is passed to Module1.ReturnValue when a return slot is
        // supplied.
        if (@params == null || nextIndx >= @params.Length)
        {
            if (pRetn != null)
            {
                *result = Module1.ReturnValue(resultItem, pRetn);
            }
            return true;
        }
        /* Ensure type matches if string param */
        if (@params[nextIndx].GetType() == typeof(string)) 
        {
            name = (string)@params[nextIndx];
            nextIndx = nextIndx+1;
            return AccessXamlMembers(name, resultItem, @params, nextIndx,
                                        setVal,
                                        pRetn, result, failedItem);
        }
        else
        {
            *result = 14247;
            *failedItem = name;
            return true;
        }
    }
    else if (nextIndx > 0)
    {
        *failedItem = name;
        return false;
    }

    // Only a top-level name gets here. It searches the logical children depth first and stops at
    // the first child that handles the name or leaves a nonzero *result, so *result should be zero
    // on entry.
    if (source.GetType().IsSubclassOf(typeof(FrameworkElement)))
    {
        srcUIElemt = (FrameworkElement)source;
        foreach (object currItem in LogicalTreeHelper.GetChildren(srcUIElemt))
        {
            if (AccessXamlMembers(name, currItem, @params, nextIndx,
                                    setVal,
                                    pRetn, result, failedItem) || *result != 0)
            {
                return true;
            }
        }
    }
    return false;
}


/// <summary>
/// Resets the id and focus, then removes the recorded handlers from the end of the lists, so that
/// all four lists shrink together and their indexes stay aligned.
/// </summary>
public void DestroyWindow()
{
    int      last;
    EventInfo eventInfo=null;
    FrameworkElement eventObj=null;

    m_jadeId = 0;

    m_lastFocus = null;

    if (m_eventSourceList != null) {
        while (m_eventSourceList.Count > 0) {
            last = m_eventSourceList.Count - 1;
            eventObj = m_eventSourceList[last];
            eventInfo = eventObj.GetType().GetEvent(m_eventNameList[last]);
            // If the event is not found by name, no handler is removed, but the entries are still
            // dropped.
            if (eventInfo != null) {
                eventInfo.RemoveEventHandler(eventObj, m_delegateList[last]);
            }
            m_eventSourceList.RemoveAt(last);
            m_eventNameList.RemoveAt(last);
            m_methodList.RemoveAt(last);
            m_delegateList.RemoveAt(last);
        }
    }
}

/// <summary>
/// Walks logical parents from sender up to the first object whose exact type is CWPFControl, which
/// can be sender itself, and forwards the event to that control's ProcessEvent. Nothing is
/// forwarded if no such parent exists or if e is null.
/// </summary>
public void GeneralEventHandler(object sender, EventArgs e)
{
    object      matchParent;
    CWPFControl parentCWPF;

    matchParent = sender;

    /* Find CWPFControl */
    while(matchParent != null)
    {
        if (matchParent.GetType() == typeof(CWPFControl))
            break;
        matchParent = LogicalTreeHelper.GetParent((DependencyObject)matchParent);
    }

    if (matchParent != null && e != null)
    {
        parentCWPF = (CWPFControl)matchParent;
        parentCWPF.ProcessEvent(sender, e);
    }
}

public void ListHeirarchy()
{
}

public JadeDotNet.CDotNetControl hostedCtrl
{
    get
    {
        return m_hostedCtrl;
    }
    set
    {
        m_hostedCtrl = value;
    }
}

public int GetId()
{
    return m_jadeId;
}

public bool designMode
{
    get { return m_designMode; }
    set { m_designMode = value; }
}

protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
{
    base.OnPreviewMouseWheel(e); 

    // Runs after the base handling, with the element that first received the wheel event.
    SendLogicalWithName(e.OriginalSource);
}

/// <summary>
/// The id given here is returned by GetId until DestroyWindow sets it to 0.
/// </summary>
public CWPFControl(int jadeId)
: base()
{
    m_jadeId=jadeId;
}

}   /* End Class CWPFControl */

public partial class CWPFSafeHandle
: SafeHandle
{

/// <summary>
/// Starts with a zero handle and ownsHandle false.
/// </summary>
public CWPFSafeHandle()
: base(System.IntPtr.Zero, false)
{
}

/// <summary>
/// Never reports the handle as invalid, so even a zero handle counts as valid.
/// </summary>
public override bool IsInvalid
{
    get {
        return false;
    }
}

/// <summary>
/// Exposes the protected SetHandle so that callers can store a handle.
/// </summary>
public virtual void SetMyHandle(System.IntPtr handle)
{
    SetHandle(handle);
}

/// <summary>
/// Releasing does nothing and reports success, so the handle stays with whoever created it.
/// </summary>
protected override bool ReleaseHandle()
{
    return true;
}

}   /* End Class CWPFSafeHandle */
