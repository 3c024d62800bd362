/*
 * Draws a wire sphere of radius size in the chosen color at this object's position as an editor
 * gizmo, to mark points in a scene.
 */
namespace TheStrive.Helper.Marking {
    public class Gizmo : UnityEngine.MonoBehaviour {
        [UnityEngine.ColorUsage(true)] [UnityEngine.SerializeField]
        private UnityEngine.Color color = UnityEngine.Color.yellow;

        [UnityEngine.Range(0.1f, 10.0f)] [UnityEngine.SerializeField]
        public float size;
        
        private void OnDrawGizmos() {
            UnityEngine.Gizmos.color = color;
            UnityEngine.Gizmos.DrawWireSphere(transform.position, size);
        }
    }
}
