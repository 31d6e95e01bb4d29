/*
 * Unity component that holds a queue of draw actions alongside a public Draw entry point and
 * Unity's OnDrawGizmos editor callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugViewer : MonoBehaviour
{
    private Queue<System.Action> OnDraw = new Queue<System.Action>();

    public void Draw(System.Action action)
    {
    }

    private void OnDrawGizmos()
    {
    }
}
