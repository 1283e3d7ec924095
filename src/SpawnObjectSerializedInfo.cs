/*
 * An empty serializable class whose only member is a parameterless constructor.
 */
using UnityEngine;
using System;

[Serializable]
public class SpawnObjectSerializedInfo : System.Object
{
	public SpawnObjectSerializedInfo( ) {}
}
