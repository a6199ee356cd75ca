/// <summary>
/// Unit conversions shared by the race code.
/// </summary>
public static class XConstants {
	public const float KPH2MPS = 1f / 3.6f;
}
