using UnityEngine;

namespace UnityStandardAssets.Water
{
    /// <summary>
    /// Fills only unset references, keeping inspector assignments. With a parent, the lookup is on
    /// the parent only, never on this object; a root tile looks on itself.
    /// </summary>
    [ExecuteInEditMode]
    public class WaterTile : MonoBehaviour
    {
		public PlanarReflection reflection;
		public WaterBase waterBase;

		public void Start ()
        {
			AcquireComponents();
        }
		
		private void AcquireComponents()
        {
            if (!reflection)
            {
                if (transform.parent)
                {
                    reflection = transform.parent.GetComponent<PlanarReflection>();
                }
                else
                {
                    reflection = transform.GetComponent<PlanarReflection>();
                }
            }
            if (!waterBase)
            {
                if (transform.parent)
                {
                    waterBase = transform.parent.GetComponent<WaterBase>();
                }
                else
                {
                    waterBase = transform.GetComponent<WaterBase>();
                }
            }
        }

		// This is called when it's known that the object will be rendered by some
		// camera. We render reflections and do other updates here.
		// Because the script executes in edit mode, reflections for the scene view
		// camera will just work!
		public void OnWillRenderObject()
        {
			if (reflection)
            {
				// Camera.current is the camera now drawing this tile, so the update runs once for
				// each camera that sees it.
				reflection.WaterTileBeingRendered (transform, Camera.current);
            }
			if (waterBase)
            {
				waterBase.WaterTileBeingRendered (transform, Camera.current);
            }
		}
    }
}
