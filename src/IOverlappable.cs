/// <summary>
/// For objects the player may roll over and take in through its hole instead of being blocked.
/// </summary>
public interface IOverlappable
{
}
