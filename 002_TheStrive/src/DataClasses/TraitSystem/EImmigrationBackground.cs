/*
 * Two-value trait enum; None is 0, so it is the default.
 */
using UnityEngine;

namespace TheStrive.DataClasses.TraitSystem
{
	public enum EImmigrationBackground
	{
		None, Immigrant
	}
}
