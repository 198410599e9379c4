// Stand-in for the TNet networking library: the [RFC(id)] attribute marking a method that can be
// called remotely (Remote Function Call) by its byte id.
using System;

namespace TNet
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class RFC : Attribute
	{
		public readonly byte id;

		public RFC(byte rid)
		{
			id = rid;
		}
	}
}
