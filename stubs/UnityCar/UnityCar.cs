// Stand-in for the car-physics package (UnityCar): CarDynamics, AxisCarController, Drivetrain,
// BrakeLights and SoundController. No vehicle is simulated: the car moves through its rigidbody,
// which the engine's physics (or whoever plays it) drives.
using System.Collections.Generic;
using UnityEngine;

public class CarDynamics : MonoBehaviour
{
    public enum Controller { Axis }

    public Controller controller;
}

// While enabled, reads the driver's input from the "Brake" and "Horizontal" (steering) axes.
public class AxisCarController : MonoBehaviour
{
    public bool reverse;
    public float brake;
    public float steering;

    void Update()
    {
        brake = Input.GetAxis("Brake");
        steering = Input.GetAxis("Horizontal");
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
