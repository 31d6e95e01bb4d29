/*
 * Initialises the sibling WorldMap with the configured world on start.
 */
using ExtensionMethods;
using UnityEngine;

[RequireComponent(typeof(WorldMap))]
public class WorldTestBootstrap : MonoBehaviour
{
    [SerializeField] private World m_World;
    [SerializeField] private Camera m_Camera;

    private void Start()
    {
        // Passes the camera's orthographic viewport in world units.
        GetComponent<WorldMap>().Init(m_World, m_Camera.OrthoViewportRectInWorldUnits(), 2);
    }

    private void Update()
    {
    }
}
