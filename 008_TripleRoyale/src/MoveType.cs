/// <summary>
/// Option sets for tween-style animations: how an object moves, punches or shakes, which component
/// is faded or recoloured, and which direction a tween plays.
/// </summary>
public enum AnimationType
{
    Animation,
    Path
}

public enum MoveType
{
    DoMove,
    DoMoveTarget,
    DoMoveX,
    DoMoveY,
    DoMoveZ,
    DoAnchorPos,
    DoAnchorPosX,
    DoAnchorPosY,
}

public enum PunchPositionType
{
    DoPunchPosition,
    DoPunchAnchorPos
}

public enum ShakePositionType
{
    DoShakePosition,
    DoShakeSnchorPos
}

public enum FadeType
{
    Renderer,
    Image,
    CanvasGroup,
    Text,
    SpriteRenderer,
    Light
}

public enum ColorType
{
    Renderer,
    Image,
    Light,
    SpriteRenderer,
    Text
}

public enum TweenPlayType
{
    Play,
    PlayForward,
    PlayBackword
}
