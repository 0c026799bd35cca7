/// <summary>
/// What a shot does to the other team; Normal is damage type 0, the one a player starts with.
/// </summary>
public enum DamageType
{
    Normal = 0
}
