/*
 * Reports whether two enum values share any set bit, after converting both to int. A test value of
 * zero always gives false.
 */
#region Using Directives

using System;

#endregion

namespace Sabresaurus.SabreCSG
{
	public static class EnumHelper
	{
		public static bool IsFlagSet(Enum candidate, Enum test)
		{
			int l1 = Convert.ToInt32(candidate);
			int l2 = Convert.ToInt32(test);

			if ((l1 & l2) != 0) // Tests if the flags are overlapping
			{
				return true;
			}
			return false;
		}
	}
}
