/*
 * An empty PropertyAttribute subclass. It carries no data, so only its presence on a field can
 * matter.
 */
using UnityEngine;

namespace Sabresaurus.SabreCSG
{
	public class ExpandPropertiesAttribute : PropertyAttribute
	{

	}
}
