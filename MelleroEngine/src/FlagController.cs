/*
 * Acts as a shared flag that is raised while any registered owner reports itself active. Owners
 * join and leave through + and -, and a query that finds none active also drops every inactive
 * owner.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mellero.Engine
{
	public class FlagController
	{
		public interface IFlagOwner
		{
			bool IsActive();
		}
		public static FlagController operator +(FlagController flag, IFlagOwner owner)
		{
			flag.owners.Add(owner);
			return flag;
		}

		public static FlagController operator -(FlagController flag, IFlagOwner owner)
		{
			flag.owners.Remove(owner);
			return flag;
		}

		public bool HasFlag()
		{
			var result = owners.Any(o => o.IsActive());
			if (owners.Count > 0 && !result)
			{
				owners.RemoveAll(o => !o.IsActive());
			}
			return result;
		}

		public List<IFlagOwner> owners		= new List<IFlagOwner>();
	}
}
