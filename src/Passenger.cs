/// <summary>
/// Holds a passenger's identifier, origin stop and randomly chosen destination stop, read-only
/// after construction, with a satisfaction value that starts at zero.
/// </summary>
public class Passenger
{
    private string id;
    private int satisfaction;
    private int origin;
    private int destination;

    public Passenger(string ID, int origin, int destination){
        id = ID;
        satisfaction = 0;
        this.origin = origin;
        // The destination argument only sets the upper end of the range; the stored stop is drawn
        // by RandomHelper.IntInterval between origin + 1 and destination + 1.
        this.destination = RandomHelper.IntInterval(origin + 1, destination + 1);
    }

    public string ID{
        get{
            return id;
        }
    }

    public int Origin{
        get{
            return origin;
        }
    }
    public int Destination{
        get{
            return destination;
        }
    }

    public int Satisfation
    {
        get
        {
            return satisfaction;
        }
    }

    public void FeelSlowDown(){

    }
    public void FeelAcceleration(){

    }
}
