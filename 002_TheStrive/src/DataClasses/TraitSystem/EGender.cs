/*
 * Two-value trait enum; Male is 0, so it is the default.
 */
using UnityEngine;

namespace TheStrive.DataClasses.TraitSystem
{
	public enum EGender
	{
		Male, Female
	}
}
