// Stand-in for the outline effect plug-in's Outline component (global namespace): draws nothing; the game only switches it on and off.
public class Outline : UnityEngine.MonoBehaviour
{
}
