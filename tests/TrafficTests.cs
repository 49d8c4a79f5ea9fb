// Traffic jobs in the streets scene (Scenes/Traffic), started by SimBus12 in the city.
using System.Linq;
using UnityEngine;
using Xunit;

public class TrafficTests
{
    // Boots into the city on line 0 (traffic share 0.25), as a player starts it.
    public static Host GoToCity()
    {
        Host host = TestGame.City("Traffic");
        Assert.Equal("Manhattan", Application.loadedLevelName);
        return host;
    }

    static VehicleCar Car()
    {
        // Single throws unless exactly one VehicleCar is not tagged Player, so every caller also
        // checks that spawning made just one traffic car.
        return ((VehicleCar[])Object.FindObjectsOfType(typeof(VehicleCar))).Single(c => c.tag != "Player");
    }

    static VehiclePlayer Bus()
    {
        return (VehiclePlayer)Object.FindObjectOfType(typeof(VehiclePlayer));
    }

    [Fact]
    public void StartSpawnsAShareOfTheSpawnPointsOnASuitableRoadAndStopRemovesThem()
    {
        Host host = GoToCity();
        VehicleCar car = Car();
        Assert.Equal("Avenue", car.State.currentRoadSegment.name);
        // The one traffic car starts on the Avenue segment at x 105 with its mesh shown.
        Assert.Equal(105f, car.transform.position.x, 3);
        Assert.True(car.GetComponentInChildren<MeshRenderer>().enabled);

        host.Run("press Escape", "click QuitButton", "click YesButton");
        // Quitting to the menu destroys the spawned car, which Unity's == reports as null, yet
        // leaves the Avenue road object in place.
        Assert.True(car == null);
        Assert.NotNull(GameObject.Find("Avenue"));
    }

    [Fact]
    public void ACarSpeedsUpToCruisingTurningItsWheelsAndHoldsAfterACollision()
    {
        Host host = GoToCity();
        VehicleCar car = Car();
        float speed = car.Physics.velocity;
        host.Run("wait 1");
        // One second raises velocity by maxAcceleration, so that value is a gain per second; four
        // more seconds must bring the car to exactly cruiseSpeed.
        Assert.Equal(speed + car.maxAcceleration, car.Physics.velocity, 3);
        host.Run("wait 4");
        Assert.Equal(car.cruiseSpeed, car.Physics.velocity);
        float z = car.transform.position.z;
        host.Run("wait 1");
        // A second at cruise speed moves the car cruiseSpeed units along +z.
        Assert.Equal(z + car.cruiseSpeed, car.transform.position.z, 2);
        Quaternion spin = car.transform.Find("modelFL").localRotation;
        Assert.NotEqual(Quaternion.identity, spin);
        foreach (string wheel in new[] { "modelFR", "modelRL", "modelRR" })
            Assert.Equal(spin, car.transform.Find(wheel).localRotation);
        // At a steady speed the wheels turn by each frame's travel: 10 degrees in 0.5 s.
        Vector3 facing = car.transform.Find("modelFL").forward;
        host.Run("wait 0.5");
        Assert.Equal(car.cruiseSpeed * 0.5f, Vector3.Angle(facing, car.transform.Find("modelFL").forward), 1);

        car.OnCollision(new Collision());
        Assert.InRange(car.waitTimeAfterCollision, 2f, 5f);
        z = car.transform.position.z;
        host.Run("wait 1.9");
        // 1.9 s is under the shortest 2 s wait, so whatever wait was drawn the car must stand
        // still with zero velocity.
        Assert.Equal(z, car.transform.position.z);
        Assert.Equal(0f, car.Physics.velocity);
        host.Run("wait 3.2");
        // 1.9 + 3.2 = 5.1 s passes the longest 5 s wait, so the car must be moving forward again.
        Assert.True(car.transform.position.z > z);
    }

    [Fact]
    public void TheServiceKeepsTheSegmentTheBusIsOn()
    {
        Host host = GoToCity();
        VehiclePlayer bus = Bus();
        RoadSegment busRoad = GameObject.Find("BusRoad").GetComponent<RoadSegment>();
        RoadSegment sideRoad = GameObject.Find("SideRoad").GetComponent<RoadSegment>();
        Assert.Same(busRoad, bus.State.currentRoadSegment);
        Assert.Same(bus, busRoad.Player);
        // The bus starts on BusRoad, which names it as its Player, 50 units along the segment.
        Assert.Equal(50f, bus.State.SegmentPosition, 3);

        bus.transform.position = new Vector3(-28, 0, 10);
        host.Run("wait 0.1");
        Assert.Same(sideRoad, bus.State.currentRoadSegment);
        Assert.Same(bus, sideRoad.Player);
        // After the move SideRoad holds the bus and BusRoad lets it go, so only one segment claims
        // it.
        Assert.Null(busRoad.Player);
        Assert.Equal(60f, bus.State.SegmentPosition, 3);
    }

    [Fact]
    public void TheBusHittingATrafficCarSparksSlowsDownStopsTheCarAndTellsOfTheImpact()
    {
        Host host = GoToCity();
        VehiclePlayer bus = Bus();
        VehicleCar car = Car();
        Collider carCollider = car.transform.Find("Collider").GetComponent<Collider>();
        GameObject impacted = null;
        float impactForce = 0;
        Callback<GameObject, float> onImpact = (g, f) => { impacted = g; impactForce = f; };
        // The listener is removed in finally because the Notifications registry is static and
        // would otherwise outlive this test.
        Notifications<GameObject, float>.AddListener("OnVehicleImpact", onImpact);
        try
        {
            bus.rigidbody.velocity = new Vector3(0, 0, 10);
            bus.rigidbody.angularVelocity = new Vector3(0, 2, 0);
            Vector3 contact = car.transform.position;
            bus.SendMessage("OnCollisionEnter", new Collision
            {
                collider = carCollider,
                relativeVelocity = new Vector3(0, 0, 5),
                contacts = new[] { new ContactPoint(contact, Vector3.back, null, carCollider), new ContactPoint(contact + Vector3.right, Vector3.back, null, carCollider) }
            });
            GameObject[] sparks = Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().Where(g => g.name == "Sparks(Clone)").ToArray();
            // Each of the two contact points gets one spark, set 0.5 units below its contact.
            Assert.Equal(2, sparks.Length);
            Assert.Equal(contact - Vector3.up * 0.5f, sparks[0].transform.position);
            Assert.Equal(new Vector3(0, 0, 0.75f), bus.rigidbody.velocity);
            // Both velocities are scaled by the same 0.075: 10 becomes 0.75 along z and 2 becomes
            // 0.15 about y.
            Assert.Equal(new Vector3(0, 0.15f, 0), bus.rigidbody.angularVelocity);
            Assert.InRange(car.waitTimeAfterCollision, 2f, 5f);
            Assert.Same(car.gameObject, impacted);
            // The impact force reported is 5, the size of the relative velocity (0, 0, 5).
            Assert.Equal(5f, impactForce);

            // A touch at walking pace on another layer does nothing.
            impacted = null;
            carCollider.gameObject.layer = 0;
            bus.SendMessage("OnCollisionEnter", new Collision { collider = carCollider, relativeVelocity = Vector3.right });
            Assert.Null(impacted);
            // With the collider on layer 0 and a relative speed of 1, no impact is sent and the
            // bus keeps its 0.75.
            Assert.Equal(new Vector3(0, 0, 0.75f), bus.rigidbody.velocity);
        }
        finally
        {
            Notifications<GameObject, float>.RemoveListener("OnVehicleImpact", onImpact);
        }
    }
}
