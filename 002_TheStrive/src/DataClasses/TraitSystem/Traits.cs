/*
 * Four enum traits of a character that round-trip through a '-'-separated string of enum names and
 * pack into one small integer ID. The separator differs from the ';' used by RunDetails, so this
 * string can sit inside one of its fields.
 */
using System;
using UnityEngine;

namespace TheStrive.DataClasses.TraitSystem
{
    [Serializable]
    public struct Traits
    {
        private const char STRING_SPLIT_CHARACTER = '-';

        [SerializeField] public EGender gender;
		
        [SerializeField] public ESkinColor skinColor;
		
        [SerializeField] public ESexuality sexuality;
		
        [SerializeField] public EImmigrationBackground immigrationBackground;
        
        public override string ToString()
        {
            return $"{gender}{STRING_SPLIT_CHARACTER}{skinColor}{STRING_SPLIT_CHARACTER}{sexuality}{STRING_SPLIT_CHARACTER}{immigrationBackground}";
        }

        public static Traits FromString(string stringRepresentation)
        {
            // Fewer than four parts throw and extra parts are ignored; Enum.Parse expects the
            // names ToString writes and throws on an unknown one.
            string[] splittedString = stringRepresentation.Split(STRING_SPLIT_CHARACTER);
            if (splittedString.Length < 4)
            {
                throw new ArgumentException("string representation does now fit run details scheme");
            }

            Traits result = new Traits();

            result.gender = (EGender) Enum.Parse(typeof(EGender), splittedString[0]);
            result.skinColor = (ESkinColor) Enum.Parse(typeof(ESkinColor), splittedString[1]);
            result.sexuality = (ESexuality) Enum.Parse(typeof(ESexuality), splittedString[2]);
            result.immigrationBackground = (EImmigrationBackground) Enum.Parse(typeof(EImmigrationBackground), splittedString[3]);
            
            return result;
        }

        /// <summary>
        /// Mixed radix: gender weighs 8, skin colour 4, sexuality 2 and background 1, so male,
        /// white, lgbt and immigrated gives 8 + 0 + 2 + 1 = 11.
        /// </summary>
        public int GetTraitID()
        {
            // 0 = female, 1 = male, 2 = queer/non nonbinary
            // 0 = white, 1 = not white
            // 0 = straight, 1 = lgbt
            // 0 = family of ancestors origin, 1 = immigrated family
            // range from 0 to 23, last bit has least impact
            return (int) gender * 2 * 2 * 2 + (int) skinColor * 2 * 2 + (int) sexuality * 2 + (int) immigrationBackground;
        }
    }
}
