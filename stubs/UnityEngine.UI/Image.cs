// Stand-in for the Unity UI package's Image; it draws nothing. Written from the callers in src/.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = new Color(1.0f, 1.0f, 1.0f);
    }
}
