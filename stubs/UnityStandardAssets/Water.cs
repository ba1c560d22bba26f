// Stand-in for Unity's Standard Assets Water: the reflection and water-base components only remember the tile and camera last rendered.
using UnityEngine;

namespace UnityStandardAssets.Water
{
    public class PlanarReflection : MonoBehaviour
    {
        public Transform LastTile { get; private set; }
        public Camera LastCamera { get; private set; }

        public void WaterTileBeingRendered(Transform tr, Camera currentCam) { LastTile = tr; LastCamera = currentCam; }
    }

    public class WaterBase : MonoBehaviour
    {
        public Transform LastTile { get; private set; }
        public Camera LastCamera { get; private set; }

        public void WaterTileBeingRendered(Transform tr, Camera currentCam) { LastTile = tr; LastCamera = currentCam; }
    }
}
