/*
 * Assembly-level attribute, usable many times, whose constructor takes a name but stores nothing.
 */
namespace vc.cppcli.attributes.bp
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
