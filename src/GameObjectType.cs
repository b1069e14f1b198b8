/// <summary>
/// The kinds of object in the break-out minigame whose names the game looks up: the paddle, the blocks and the four walls.
/// </summary>
public enum GameObjectType
{
    Paddle,
    Block,
    LeftWall,
    RightWall,
    TopWall,
    BottomWall,
}
