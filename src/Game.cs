/// <summary>
/// Holds one static weather that every caller reads for fog.
/// </summary>
public class Game
{
	public static Weather currentWeather = new Weather();
}
public class Weather
{
	public bool fog;
	public bool IsFog()
	{
		return fog;
	}
}
