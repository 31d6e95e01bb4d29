/*
 * Separate menu type for memory mode that reuses MenuPlay's behavior unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace OBTETEC
{
    public class MenuPlayMemoryMode : MenuPlay
    {
    }
}
