using UnityEngine;

/// <summary>
/// Plain classes cannot run coroutines; they start them on this behaviour, which the installer puts
/// on its own GameObject.
/// </summary>
public class AsyncProcessor : MonoBehaviour
{
}
