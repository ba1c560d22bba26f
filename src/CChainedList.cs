using System.Collections;
using UnityEngine;

// the "objects" elements in a chained list must be instance of this class
public class CChainElement
{
	public CChainElement m_Prev;
	public CChainElement m_Next;

	public CChainElement() { m_Prev = m_Next = null; }

	public void AddAfter(CChainElement Ptr)
	{	// add the element after Ptr
		// Ptr's old next gets its back link repointed before Ptr.m_Next is overwritten; this
		// element's own previous links are not cleared, so Remove it first if it is already in a
		// chain.
		if (Ptr.m_Next != null) Ptr.m_Next.m_Prev = this;
		m_Next = Ptr.m_Next;
		m_Prev = Ptr;
		Ptr.m_Next = this;
	}

	public void AddEnd(CChainElement Ptr)
	{	// add the element at the end of the chain inculing Ptr's one
		while (Ptr.m_Next != null)
			Ptr = Ptr.m_Next;
		Ptr.m_Next = this;
		m_Prev = Ptr;
		m_Next = null;
	}

	public void AddBefore(CChainElement Ptr)
	{	// add the element before Ptr
		// No list head is updated here; CChainList.AddBefore moves m_First when inserting before
		// it.
		if (Ptr.m_Prev != null) Ptr.m_Prev.m_Next = this;
		m_Next = Ptr;
		m_Prev = Ptr.m_Prev;
		Ptr.m_Prev = this;
	}

	public void Remove()
	{	// remove this from the chain
		if (m_Prev != null) m_Prev.m_Next = m_Next;
		if (m_Next != null) m_Next.m_Prev = m_Prev;
		m_Prev = m_Next = null;
	}

	// Remove all next elements
	public void DelAllNext()
	{
		for (CChainElement l_Next1, l_Next2 = m_Next; l_Next2 != null; l_Next2 = l_Next1)
		{
			l_Next1 = l_Next2.m_Next;
			l_Next2.m_Prev = l_Next2.m_Next = null;
		}
	}

	public void DelAll()
	{	// Remove all previous and next elements
		CChainElement l_Prev = this;
		while (l_Prev.m_Prev != null)
			l_Prev = l_Prev.m_Prev;
		l_Prev.DelAllNext();
		m_Next = null;
	}

	public CChainElement GetLast()
	{	// Get the last element
		CChainElement l_ptr;
		for (l_ptr = this; l_ptr.m_Next != null; l_ptr = l_ptr.m_Next) ;
		return l_ptr;
	}
}

// object which represents a chained list : it contains the element count (optional) and the head of the list
public class CChainList : IEnumerable
{
	/// <summary>
	/// m_Count is kept only by CChainList methods; linking through CChainElement directly leaves it
	/// stale.
	/// </summary>
	public CChainElement m_First = null;
	public int m_Count = 0;

	/// <summary>
	/// Shares the source's element chain rather than copying it.
	/// </summary>
	public CChainList(CChainList Src) { m_Count = Src.m_Count; m_First = Src.m_First; }
	public CChainList() { m_Count = 0; m_First = null; }

	public int Count { get { return m_Count; } set{ m_Count = value; } }

	public IEnumerator GetEnumerator()
	{
		return new CChainedListEnumerator(this);
	}

	// add Element at the end of the list
	public void AddEnd(CChainElement Element)
	{
		if (m_First == null) m_First = Element;
		else Element.AddEnd(m_First);
		m_Count++;
	}	

	// add Element at the begining of the list (default behaviour)
	public void Add(CChainElement Element)
	{
		// Insert at head takes constant time, whereas AddEnd walks the whole chain.
		if (m_First != null) m_First.m_Prev = Element;
		Element.m_Next = m_First;
		m_First = Element;
		m_Count++;
	}

	// add NewElement after ListElement
	public void AddAfter(CChainElement NewElement, CChainElement ListElement)
	{
		NewElement.AddAfter(ListElement);
		m_Count++;
	}

	// add NewElement before ListElement
	public void AddBefore(CChainElement NewElement, CChainElement ListElement)
	{
		NewElement.AddBefore(ListElement);
		if (ListElement == m_First) m_First = NewElement;
		m_Count++;
	}

	// remove Element from the list
	public void Remove(CChainElement Element)
	{
		// The head must move on before Element.Remove clears its links.
		if (Element == m_First) m_First = m_First.m_Next;
		Element.Remove();
		m_Count--;
	}

	// remove the Element of index ElementIndex from the list
	public void Remove(int ElementIndex)
	{
		CChainElement l_Element = Get(ElementIndex);
		// An out-of-range index only logs a warning through Get.
		if (l_Element != null) Remove(l_Element);
	}

	// Get the element index=ElementIndex within the chained list
	// ElementIndex = 0 is the first in the list.
	public CChainElement Get(int ElementIndex)
	{
		int l_Index = 0;
		foreach (CChainElement l_Element in this)
			if (l_Index++ == ElementIndex) return l_Element;
		Debug.LogWarning("ElementIndex #" + ElementIndex + " is incorrect (Max Index = #" + m_Count + ")");
		return null;
	}
	
	// Get the position in the list of the Element
	// return -1 if the Element isn't in the list
	public int GetIndex(CChainElement Element)
	{
		if (Element == null) return -1;
		int l_Index=0;
		foreach (CChainElement l_Element in this)
		{
			if (l_Element == Element) return l_Index;
			l_Index++;
		}
		Debug.LogWarning("Element isn't in this list!");
		return -1;
	}

	// Get the last element of the chain
	public CChainElement GetLast()
	{
		if (m_First == null) return null;
		CChainElement l_Element;
		for (l_Element = m_First; l_Element.m_Next != null; l_Element = l_Element.m_Next) ;
		return l_Element;
	}

	// remove all elements in the list
	public void Clear()
	{
		if (m_First != null)
		{
			m_First.DelAll();
			m_First = null;
		}
		m_Count = 0;
	}

	public void Add(CChainList OtherList)
	{
		// Prepends the other list: this A,B plus other X,Y gives X,Y,A,B, and the other list is
		// left empty.
		if (OtherList.m_First != null)
		{
			if (m_First != null)
			{
				CChainElement l_Element;
				for (l_Element = OtherList.m_First; l_Element.m_Next != null; l_Element = l_Element.m_Next) ;
				l_Element.m_Next = m_First;
				m_First.m_Prev = l_Element;
			}
			m_Count += OtherList.m_Count;
			m_First = OtherList.m_First;
			OtherList.m_Count = 0;
			OtherList.m_First = null;
		}
	}
};

// get the elements from its list
public class CChainedListEnumerator : IEnumerator
{
	public readonly CChainList m_ChainedList;
	public CChainElement m_Current = null;
	public CChainElement m_Next = null;
	public int m_Position = -1;

	public CChainedListEnumerator(CChainList ChainedList) { m_ChainedList = ChainedList; }

	public CChainElement Current { get { return m_Current; } }
	object IEnumerator.Current { get { return Current; } }

	/// <summary>
	/// The successor is read before the current element is returned, so removing the current
	/// element during foreach does not end the loop early.
	/// </summary>
	public bool MoveNext()
	{
		if (m_Position < 0)
		{
			m_Current = m_ChainedList.m_First;
			m_Next = m_Current == null ? null : m_Current.m_Next;
		}
		else
		{
			m_Current = m_Next;
			m_Next = m_Current == null ? null : m_Current.m_Next;
		}
		m_Position ++;
		return m_Current != null;
	}

	public void Reset() { m_Position = -1; m_Current = null; }
};

/// <summary>
/// Stack node whose constructor pushes itself: with top null, new(ref top, a) then new(ref top, b)
/// leaves top = b and b.m_Next = a.
/// </summary>
public class CLinkedStack
{
	public CLinkedStack m_Next;
	public object m_Obj;

	public CLinkedStack(ref CLinkedStack Prev, object Obj)
	{
		m_Next = Prev;
		Prev = this;
		m_Obj = Obj;
	}

	//Clears the stack.
	public void Clear()
	{
		// Unlinks every node below this one; this node keeps its m_Obj.
		while (m_Next != null)
		{
			CLinkedStack l_Obj = m_Next.m_Next;
			m_Next.m_Next = null;
			m_Next = l_Obj;
		}
	}
};
