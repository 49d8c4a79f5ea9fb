/*
 * Component with no members, registered under a traffic vehicle-spawn menu path.
 */
using UnityEngine;

[AddComponentMenu("Freedom/Components/Traffic/Vehicle spawn")]
public class SpawnPoint : MonoBehaviour {

}
