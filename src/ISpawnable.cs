/// <summary>
/// Callbacks for objects notified just before respawning and again on spawn.
/// </summary>
public interface ISpawnable
{
    void OnAboutToRespawn();
    void OnSpawn();
}
