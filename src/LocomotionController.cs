using UnityEngine;

/// <summary>
/// Walks its object through its CharacterController: MoveDirection sets the direction it keeps
/// walking in (at speed, facing it) until Stop; Look turns it to face a direction.
/// </summary>
[AddComponentMenu("Freedom/Game/Controllers/Locomotion controller")]
[RequireComponent(typeof(CharacterController))]
public class LocomotionController : MonoBehaviour
{
    public float speed = 2.0f;

    private CharacterController controller;

    private Vector3 velocity;

    public Vector3 Velocity
    {
        get { return velocity; }
    }

    private void Awake()
    {
        controller = GetComponent<CharacterController>();
    }

    public void MoveDirection(Vector3 direction)
    {
        direction.y = 0;
        velocity = direction.normalized * speed;
        Look(direction);
    }

    public void Look(Vector3 direction)
    {
        direction.y = 0;
        if (direction != Vector3.zero)
        {
            transform.rotation = Quaternion.LookRotation(direction);
        }
    }

    public void Stop()
    {
        velocity = Vector3.zero;
    }

    public bool IsGrounded()
    {
        return controller.isGrounded;
    }

    private void Update()
    {
        if (velocity != Vector3.zero)
        {
            controller.Move(velocity * Time.deltaTime);
        }
    }
}
