/*
 * Sizes this RectTransform vertically to fit the children stacked by its VerticalLayoutGroup, at
 * Start or from the context menu.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TheStrive.UI.Ranking {
    [RequireComponent(typeof(RectTransform), typeof(VerticalLayoutGroup))]
    public class HeightAdjuster : MonoBehaviour {
        private void Start() {
            AdjustHeight();
        }

        [ContextMenu("AdjustHeight")]
        public void AdjustHeight() {
            var layoutGroup = GetComponent<VerticalLayoutGroup>();
            // Starts one spacing short because n children need n-1 gaps: padding 10+10, spacing 5
            // and three children 50 high give 20 - 5 + 3*55 = 180. With no children the result is
            // the padding minus one spacing.
            float height = layoutGroup.padding.bottom + layoutGroup.padding.top - layoutGroup.spacing;
            foreach (Transform child in transform) {
               height += child.GetComponent<RectTransform>().rect.height + layoutGroup.spacing;
            }

            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }
        
    }
}
