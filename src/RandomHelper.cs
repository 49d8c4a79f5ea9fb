using UnityEngine;
using System.Collections.Generic;
using System;

public sealed class RandomHelper
{
    /// <summary>
    /// One shared generator for every helper, so all values come from a single time-seeded
    /// sequence.
    /// </summary>
    private static readonly System.Random random = new System.Random();

    #region INT

    public static int Int(int max)
    {
        return random.Next(max);
    }

    #endregion

    #region FLOAT

    public static float Float()
    {
        return (float)random.NextDouble();
    }

    #endregion

    #region DOUBLE

    public static double Double()
    {
        return random.NextDouble();
    }

    #endregion

    #region INTERVAL

    /// <summary>
    /// The upper bound is exclusive: IntInterval(1, 4) returns 1, 2 or 3.
    /// </summary>
    public static int IntInterval(int min, int max)
    {
        return random.Next(min, max);
    }

    public static float FloatInterval(float min, float max)
    {
        return min + (float)random.NextDouble() * (max - min);
    }

    public static double DoubleInterval(double min, double max)
    {
        return min + random.NextDouble() * (max - min);
    }

    #endregion

    #region CHOICE

    /// <summary>
    /// Returns true when the roll is at most chanceOfTrue, so 0.25 is true about a quarter of the
    /// time, and 1 or more is always true.
    /// </summary>
    public static bool Choice(float chanceOfTrue)
    {
        return !(random.NextDouble() > chanceOfTrue);
    }

    #endregion

    #region WEIGHTED

    // Given a list, it returns the index of the item
    // weighted acording to its value. The higher the value
    // (the weight), the more probable it is selecting that
    // index. Try, for example, weighted({1,1,1}).
    // If the weight of an item is negative, it is never selected
    public static int Weighted(List<int> weights)
    {
		int total = 0;
		
		foreach (int weight in weights)
		{
			if(weight < 0)
			{
			 	Debug.LogWarning("Weight can not be negative");
			}
			
			total += Mathf.Max(weight, 0);
		}
        
        // The total is the sum of the positive weights; for {1,2,1} the roll is 0..3.
        int rand = Int(total);
        int step = 0;
        int index = 0;

		foreach (int weight in weights)
		{
			// Zero and negative weights add no step, so their index can never be returned.
			if (weight > 0)
			{
	            step += weight;

	            // With {1,2,1}, a roll of 0 gives index 0, rolls 1 and 2 give index 1, and a roll
	            // of 3 gives index 2.
	            if (rand < step)
	            {
	                return index;
	            }
			}

            index++;
		}

        return 0;
    }


    #endregion

    #region VECTOR

    /// <summary>
    /// Each axis is drawn from -1..1 before normalizing, so directions are not spread evenly over
    /// the sphere.
    /// </summary>
    public static Vector3 Vector3Normalized()
    {
        Vector3 v = new Vector3(FloatInterval(-1, 1), FloatInterval(-1, 1), FloatInterval(-1, 1));
        v.Normalize();
        return v;
    }

    #endregion

    #region COLOR

    public static Color Color()
    {
        return new Color((float)random.NextDouble(),(float)random.NextDouble(),(float)random.NextDouble());
    }

    /// <summary>
    /// The random part is at most 0.5, so each channel ends between mix/2 and mix/2 + 0.25; a mix
    /// channel of 1 gives 0.5..0.75.
    /// </summary>
    public static Color Color(Color mix)
    {
        float r = (float)random.NextDouble()*0.5f;
        float g = (float)random.NextDouble()*0.5f;
        float b = (float)random.NextDouble()*0.5f;
        
        r = (r+mix.r) * 0.5f;
        g = (g+mix.g) * 0.5f;
        b = (b+mix.b) * 0.5f;
        
        return new Color(r,g,b);
    }

    #endregion
    
    #region POSITION

    public static Vector3 Position(Vector3 minBoxPos, Vector3 maxBoxPos)
    {
        return new Vector3(FloatInterval(minBoxPos.x, maxBoxPos.x), FloatInterval(minBoxPos.y, maxBoxPos.y), FloatInterval(minBoxPos.z, maxBoxPos.z));
    }

    #endregion
}
