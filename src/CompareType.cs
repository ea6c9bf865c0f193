/// <summary>
/// How an AI condition compares a count or amount with its value: value Less amount, and so on.
/// </summary>
public enum CompareType
{
    Less,
    LessEqual,
    Equal,
    EqualLarger,
    Larger
}
