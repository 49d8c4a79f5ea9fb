// Stand-in for the car-physics package (UnityCar): CarDynamics, AxisCarController, Drivetrain,
// BrakeLights and SoundController. No vehicle is simulated: the axis controller sets the speed of
// the car's rigidbody, which the engine stand-in moves.
using System.Collections.Generic;
using UnityEngine;

public class CarDynamics : MonoBehaviour
{
    public enum Controller { Axis }

    public Controller controller;
}

// While enabled, reads the driver's input from the "Throttle", "Brake" and "Horizontal" (steering)
// axes. Each fixed step the speed along the car's forward, taken from the rigidbody's velocity,
// rises with the throttle and falls with the brake, never below 0 (no reverse gear); the steering
// turns the car about its up axis while it moves; the result is the rigidbody's new velocity.
public class AxisCarController : MonoBehaviour
{
    // Metres a second gained each second at full throttle, lost at full brake; degrees a second
    // turned at full steering.
    const float acceleration = 2f, braking = 6f, turnRate = 30f;

    public bool reverse;
    public float brake;
    public float steering;

    void Update()
    {
        brake = Input.GetAxis("Brake");
        steering = Input.GetAxis("Horizontal");
    }

    void FixedUpdate()
    {
        Update(); // this step's input
        float dt = Time.fixedDeltaTime;
        float speed = Vector3.Dot(rigidbody.velocity, transform.forward);
        speed = Mathf.Max(0f, speed + (Input.GetAxis("Throttle") * acceleration - brake * braking) * dt);
        if (speed > 0) transform.Rotate(0, steering * turnRate * dt, 0);
        rigidbody.velocity = transform.forward * speed;
    }
}

public class Drivetrain : MonoBehaviour
{
    // The car's speed in m/s.
    public float velo
    {
        get { return rigidbody.velocity.magnitude; }
    }
}

public class BrakeLights : MonoBehaviour
{
    public List<Material> brakeLights = new List<Material>();
}

public class SoundController : MonoBehaviour
{
    // Sets the volume of the audio sources on this object and below it.
    public void SetFXVolume(float volume)
    {
        foreach (AudioSource source in GetComponentsInChildren<AudioSource>()) source.volume = volume;
    }
}
