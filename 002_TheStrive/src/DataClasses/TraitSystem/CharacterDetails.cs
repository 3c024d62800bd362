/*
 * A ScriptableObject asset holding a character's display name and Traits, exposing each trait and
 * the numeric ID derived from them.
 */
using UnityEngine;

namespace TheStrive.DataClasses.TraitSystem
{
	[CreateAssetMenu(fileName = "CharacterDetails", menuName = "Create Character Details", order = 1)]
	public class CharacterDetails : ScriptableObject
	{
		/// <summary>
		/// This field hides the inherited UnityEngine.Object.name inside the class, so Name reads
		/// and writes this serialized string, not the asset's name.
		/// </summary>
		[SerializeField] private string name;
		
		[SerializeField] private Traits traits;

		public string Name
		{
			get => name; 
			set => name = value;
		}

		public Traits Traits => traits;
		
		public EGender Gender => traits.gender;

		public ESkinColor SkinColor => traits.skinColor;
		
		public ESexuality Sexuality => traits.sexuality;
		
		public EImmigrationBackground ImmigrationBackground => traits.immigrationBackground;

		public void SetTraits(Traits newTraits)
		{
			traits = newTraits;
			// Flags the asset as changed after the traits are replaced.
			SetDirty();
		}

		public int GetCharacterID()
		{
			return traits.GetTraitID();
		}
	}
}
