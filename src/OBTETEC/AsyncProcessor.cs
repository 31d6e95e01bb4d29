/*
 * An empty component with no fields or methods of its own.
 */
namespace OBTETEC
{
	using UnityEngine;

	public class AsyncProcessor : MonoBehaviour
	{

	}
}
