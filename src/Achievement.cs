/// <summary>
/// Five achievements, each an enum value from 0 to 4 in declared order.
/// </summary>
public enum Achievement
{
    ANewBeginning,
    BrotherCanYouHearMe,
    ThePathThatDivides,
    HymnOfAThousandVoices,
    TheRoadToRevolution
}
