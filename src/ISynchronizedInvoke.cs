/*
 * A control that reports focus, location and whether calls need marshalling, and queues delegates
 * with arguments through BeginInvoke.
 */
using System;

internal interface ISynchronizedInvoke
{
    bool ContainsFocus();
    bool IsFocused();
    bool InvokeRequired { get; }
    FloatPoint2 GetLocation();
    void SetLocation(FloatPoint2 value);
    void BeginInvoke(Delegate method, object[] args);
    void Focus();
}
