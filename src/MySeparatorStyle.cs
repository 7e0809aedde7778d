/// <summary>
/// Picks one of three separator looks, stored as int values 0 to 2.
/// </summary>
public enum MySeparatorStyle : int
{
    Lowered = 0,
    Raised = 1,
    Flat = 2,
}
