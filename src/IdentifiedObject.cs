/*
 * Keeps default reference equality and hashing; GetBaseHashCode exposes that hash, and CheckID
 * calls are compiled only in DEBUG builds.
 */
using System;
using System.Diagnostics;

internal class IdentifiedObject
{
    protected IdentifiedObject()
    {
    }

    public int GetBaseHashCode()
    {
        return base.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        return base.Equals(obj);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    [Conditional("DEBUG")]
    public virtual void CheckID(string who)
    {
    }
}
