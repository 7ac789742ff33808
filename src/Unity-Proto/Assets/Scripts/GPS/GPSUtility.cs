using UnityEngine;

/// <summary>
/// Converts GPS coordinates to local metres around an origin, treating the area as flat.
/// </summary>
public static class GPSUtility
{
	[System.Serializable]
	public struct LatLongAltData
	{
		/// <summary>
		/// Readonly, so values are set only through the constructor.
		/// </summary>
		public readonly float lat;
		public readonly float lon;
		public readonly float alt;

		public LatLongAltData(float _lat, float _lon, float _alt)
		{
			lat = _lat;
			lon = _lon;
			alt = _alt;
		}

		public override string ToString() {
			return  $"lat: {lat}, long: {lon}, alt: {alt}";
		}
	}

	public struct LatLongData
	{
		public readonly float lat;
		public readonly float lon;
	}

	public static LatLongAltData Origin { get; private set; }
	public static LatLongAltData Min { get; private set; }
	public static LatLongAltData Max { get; private set; }
	
	// Simulation bounds in terms of GPS
	public static void Init (LatLongAltData min, LatLongAltData max)
	{
		Min = min;
		Max = max;
		// Origin is the midpoint of the bounds; lat 40 and 41 give 40.5.
		Origin = new LatLongAltData((min.lat + max.lat) * .5f, (min.lon + max.lon) * .5f,
			(min.alt + max.alt) * .5f);

		// Both factors depend on Origin.lat, so they are computed only after Origin is set.
		LatXYZScaleFactor = CalcLatXYZScaleFactor();
		LonXYZScaleFactor = CalcLonXYZScaleFactor();
	}

	public static void Init(LatLongAltData data)
	{
		Origin = data;
		LatXYZScaleFactor = CalcLatXYZScaleFactor();
		LonXYZScaleFactor = CalcLonXYZScaleFactor();
	}
	
	// Calculate this so we don't have to recalculate this every time we 
	// convert a position
	private static float CalcLatXYZScaleFactor ()
	{
		// a1 is the length of a degree of latitude at the equator of earth (in m)
		const float a1 = 111132.92f;
		// a2 is variation in another parameter that is influential enough to
		// factor into the length of a latitude, but not enough to override a1
		const float a2 = 559.82f;
		// a3 is variation in yet another parameter that is influenctial enough to 
		// factor into the length of a latitude but not enough to override a1 or a2
		const float a3 = 2f;

		// Get the length of the first circle
		float latFactor = a1 - a2 * Mathf.Cos(a3 * Origin.lat * Mathf.Deg2Rad);

		// global positioning coefficients can be further expanded as the earth
		// is not a perfect sphere, to get a more accurate measurement of the
		// length of a latitude.
		const float b1 = 1.175f;
		const float b2 = 4f;
		// At lat 0 the total is 111132.92 − 559.82 + 1.175 − 0.0023, about 110574.27 m per degree.
		latFactor += b1 * Mathf.Cos(b2 * Origin.lat * Mathf.Deg2Rad);

		const float c1 = .0023f;
		const float c2 = 6f;
		latFactor -= c1 * Mathf.Cos(c2 * Origin.lat * Mathf.Deg2Rad);
		

		return latFactor;
	}

	private static float CalcLonXYZScaleFactor ()
	{
		// a1 is the length of a degree of longitude at the equator (in m)
		const float a1 = 111412.84f;

		// a2 is variation in another parameter that is influential enough to
		// factor into the length of a latitude, but not enough to override a1
		// you can see, if the latitude  is 0 that the length of the
		// longitude is at its max
		// if the latitude is pi/2, we at the north pole and the length becomes 0
		float lonFactor = a1 * Mathf.Cos(Origin.lat * Mathf.Deg2Rad);

		const float a3 = 93.5f;
		const float a4 = 3;
		// At lat 0 the total is 111412.84 − 93.5 + 0.118, about 111319.46 m per degree.
		lonFactor -= a3 * Mathf.Cos(a4 * Origin.lat * Mathf.Deg2Rad);

		const float a5 = .118f;
		const float a6 = 5;
		lonFactor += a5 * Mathf.Cos(a6 * Origin.lat * Mathf.Deg2Rad);
		
		return lonFactor;
	}

	// Set these to private which can only be modified in Init
	// but can be read elsewhere
	public static float LatXYZScaleFactor { get; private set; }
	/// <summary>
	/// Both stay 0 until one of the Init overloads runs.
	/// </summary>
	public static float LonXYZScaleFactor { get; private set; }

	// pass in origin so we can change the origin in the editor to the center of the
	// road network
	public static Vector3 LatLongAltToXYZ (LatLongAltData data, LatLongAltData _origin)
	{
		// this currently works as a conversion so that a degree of lat is z and a degree of
		// lon is x and an alt is y
		Vector3 pos = new Vector3()
		{
			x = (data.lon - _origin.lon) * LonXYZScaleFactor,
			z =  (data.lat - _origin.lat) * LatXYZScaleFactor,
			y = data.alt - _origin.alt
		};
		// The scale factors come from the Origin given to Init, not from _origin; only the offset
		// uses _origin.
		return pos;
	}

	// an inverse of the above function so that we can go back to LatLon frame of reference from
	// strictly Unity scale. 
	public static LatLongAltData XYZToLatLongAlt (Vector3 pos, LatLongAltData _origin)
	{
		// Inverse of LatLongAltToXYZ with the same Init factors; at lat 0, x = 111319.46 maps back
		// to 1 degree of longitude.
		pos.x /= LonXYZScaleFactor;
		pos.z /= LatXYZScaleFactor;

		// this assumes it's on a flat plane so that cos(lat), which the longitude scale holds,
		// is not messed up by the change in latitude
		LatLongAltData data = new LatLongAltData(
			pos.z + _origin.lat,
			pos.x + _origin.lon,
			pos.y + _origin.alt);

		return data;
	}
}
