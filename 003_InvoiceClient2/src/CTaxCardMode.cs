/// <summary>
/// Lists three integer-backed modes; tcmNone is zero, so default values resolve to it.
/// </summary>
public enum CTaxCardMode : int
{
    tcmNone = 0,
    tcmSimulate = 1,
    tcmHave = 2,
}
