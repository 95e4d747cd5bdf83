/// <summary>
/// Integer analytics parameters, each tied by AnalyticsParam to its key.
/// </summary>
public enum AnalyticIntParameterIds
{
	[AnalyticsParam("characterIndex")]
	CharacterIndex,
	[AnalyticsParam("cloudNumber")]
	CloudNumber,
	[AnalyticsParam("typeId")]
	TypeId
}
