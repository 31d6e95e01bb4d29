/*
 * On start, puts this particle system's renderer on sorting layer 0 with the configured sorting
 * order.
 */
using UnityEngine;

public class ParticleSorting : MonoBehaviour
{
    public int sortingOrder = 3;

    void Start()
    {
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerID = 0;
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = sortingOrder;
    }

    void Update()
    {
    }
}
