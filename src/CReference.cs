/*
 * Manual reference counting: Get adds a reference, and Release removes one, calling Dispose at
 * zero.
 */
using UnityEngine;

public class CReference
{
    public int m_Count = 0;
    public CReference()
    {

    }

    public CReference Get()
    {
        m_Count++;
        return this;
    }

    public void Release()
    {
        // Each Release must follow a matching Get, so the count is positive here.
        CAssert.Check(m_Count > 0);
        if (--m_Count == 0)
            Dispose();
    }

    public virtual void Dispose()
    {

    }
}
