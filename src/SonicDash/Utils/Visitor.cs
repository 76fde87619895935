/*
 * Maps element types to delegates and, when an element is visited, calls the matching delegate
 * with the element and this visitor.
 */
using System;
using System.Collections.Generic;

namespace SonicDash.Utils
{
public class Visitor
{
	public delegate void VisitDelegate(Visitable element, Visitor visitor);

	Dictionary<Type, VisitDelegate> m_functionLookup = new Dictionary<Type, VisitDelegate>();

	public void Visit<T>(T element) where T : Visitable
	{
		VisitDelegate functionPointer = null;

		// The lookup is keyed by the compile-time T, not the element's runtime type, and types
		// with no registered delegate are skipped.
		if(m_functionLookup.TryGetValue(typeof(T), out functionPointer))
		{
			functionPointer.Invoke(element, this);
		}
	}

	public void AddVisitor(Type theType, VisitDelegate functionPointer)
	{
		m_functionLookup.Add(theType, functionPointer);
	}

}
}
