/*
 * Pairs an object reference with a property name as an immutable value.
 */
using UnityEngine;

internal struct ObjectPropertyKey
{
	public readonly object ObjectRef;

	public readonly string PropertyName;

	public ObjectPropertyKey(object objectRef, string propertyName)
	{
		this.ObjectRef = objectRef;
		this.PropertyName = propertyName;
	}
}
