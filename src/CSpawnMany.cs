/*
 * On start, spawns m_NbSpawn copies of a prefab in a widening triangle ahead of this object. Row n
 * holds n copies one unit apart, starting half a row width to the left. The first row is three
 * units forward, and each later row is one unit further. Spawning stops mid-row once the count is
 * reached.
 */
using UnityEngine;

public class CSpawnMany : MonoBehaviour
{
    public int m_NbSpawn;
    public GameObject m_ObjectToSpawn;

    void Start()
    {
        if (m_ObjectToSpawn == gameObject)
        {
            Debug.LogWarningFormat("Can't spawn object '{0}' as this script is attached to it and thus it'll recursive !\n", gameObject);
            return;
        }
        if (m_ObjectToSpawn == null)
        {
            Debug.LogWarningFormat("No object to spawn (from '{0}')\n", gameObject);
            return;
        }

        float Distance = 3f;
        float StepSize = 1f;
        var This = gameObject;

        int Size = 1;
        // Example: 4 copies give one at 3 units forward, two at 4 and one at 5.
        for (var i = 0; i < m_NbSpawn; )
        {
            // Locate start of next line
            var Location = This.transform.position + This.transform.forward * Distance - This.transform.right * StepSize * Size * .5f;

            // 1 Line
            for (var j = 0; j < Size && i < m_NbSpawn; j++, i++)
            {
                Instantiate(m_ObjectToSpawn, Location, Quaternion.identity);

                // Step Right
                Location += This.transform.right * StepSize;
            }

            Distance += 1f;
            Size++;
        }
    }
}
