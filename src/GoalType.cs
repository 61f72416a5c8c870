/// <summary>
/// Goal of a mission or achievement, read as a number from the "goalType" column of the mission
/// and achievement tables.
/// </summary>
public enum GoalType
{
}
