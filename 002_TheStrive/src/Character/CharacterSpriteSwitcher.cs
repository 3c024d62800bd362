/*
 * Sets every assigned SpriteResolver to one shared label while keeping each resolver's own
 * category; the int overload looks the label up in labels, so the index must lie within that
 * array.
 */
using UnityEngine;
using UnityEngine.Experimental.U2D.Animation;

namespace TheStrive.Character
{
   public class CharacterSpriteSwitcher : MonoBehaviour
   {
      [SerializeField] private SpriteResolver[] spriteResolvers;
      [SerializeField] private string[] labels;

      public void SwitchToSpriteSet(int labelId)
      {
         SwitchToSpriteSet(labels[labelId]);
      }

      public void SwitchToSpriteSet(string label)
      {
         foreach (var spriteResolver in spriteResolvers)
         {
            spriteResolver.SetCategoryAndLabel(spriteResolver.GetCategory(), label);
         }
      }
   }
}
