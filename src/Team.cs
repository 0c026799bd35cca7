/// <summary>
/// Player.myTeam values: 0 is the angel and 1 the skeleton.
/// </summary>
public enum Team
{
    Angel = 0,
    Skeleton = 1
}
