// Stand-in for UnityEngine's HideInInspector: hides a field in the editor; nothing reads it here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}
}
