/// <summary>
/// String analytics parameters, each tied by AnalyticsParam to the key it is reported under.
/// </summary>
public enum AnalyticStringParameterIds
{
	[AnalyticsParam("discordName")]
	DiscordName,
	[AnalyticsParam("checkpointTimestamp")]
	CheckpointTimestamp,
	[AnalyticsParam("levelId")]
	LevelId,
	[AnalyticsParam("questId")]
	QuestId,
	[AnalyticsParam("toolId")]
	ToolId
}
