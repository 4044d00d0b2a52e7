using UnityEngine;

//Script to pack into the asset bundle to locate its assembly
public class PPAssemblyLocator : MonoBehaviour
{
}
