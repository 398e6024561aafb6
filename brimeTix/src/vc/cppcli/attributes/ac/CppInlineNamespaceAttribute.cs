/*
 * Assembly-level attribute, usable many times, whose constructor takes a name but keeps nothing.
 */
namespace vc.cppcli.attributes.ac
{
	using System;

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		public CppInlineNamespaceAttribute(string name)
		{
		}
	}
}
