// Stand-in for the base component of Unity's standard-asset water; the water scripts only require it.
namespace UnityStandardAssets.Water
{
    public class WaterBase : UnityEngine.MonoBehaviour { }
}
