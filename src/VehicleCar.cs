/*
 * Traffic car vehicle that accepts only road segments allowing cars, spins its wheel models by its
 * speed each frame, and draws a new post-collision wait when hit. Setup hides it, clears that wait
 * and looks up the four wheel children, except on objects tagged Player.
 */
using UnityEngine;

[AddComponentMenu("Freedom/Components/Traffic/Vehicle car")]
public class VehicleCar : Vehicle
{
    private float angle;

    private Transform wheelFR;

    private Transform wheelFL;

    private Transform wheelBR;

    private Transform wheelBL;

    public VehicleCar()
    {
        this.vehicleType = Vehicle.Types.CAR;
    }

    public override void Setup()
    {
        this.Visible = false;

        waitTimeAfterCollision = 0;
        if (this.gameObject.tag != "Player")
        {
            this.wheelFL = this.gameObject.transform.FindChild("modelFL");
            this.wheelFR = this.gameObject.transform.FindChild("modelFR");
            this.wheelBL = this.gameObject.transform.FindChild("modelRL");
            this.wheelBR = this.gameObject.transform.FindChild("modelRR");
        }
    }

    protected virtual void Update()
    {
        base.Update();
        // Wheels spin only while moving forward and only if the wheel lookup ran. Each frame turns
        // them by that frame's travel.
        if (this.Physics.velocity > 0 && this.wheelFR != null)
        {
            // Rotate takes degrees, so velocity 10 at deltaTime 0.02 turns each wheel 0.2 degrees
            // about its local x axis.
            this.angle = this.Physics.velocity * Time.deltaTime;
            this.wheelFR.Rotate(this.angle, 0, 0);
            this.wheelFL.Rotate(this.angle, 0, 0);
            this.wheelBR.Rotate(this.angle, 0, 0);
            this.wheelBL.Rotate(this.angle, 0, 0);
        }
    }

    public override bool CheckRoadForSuitability(RoadSegment segment)
    {
        return segment.CarsAllowed;
    }

    public override void OnCollision(Collision collision)
    {
        // The wait bounds 2 and 5 go to RandomHelper.FloatInterval, and Setup resets the wait to
        // 0.
        this.waitTimeAfterCollision = RandomHelper.FloatInterval(2.0f, 5.0f);
    }
}
