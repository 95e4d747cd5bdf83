/// <summary>
/// Float analytics parameters, each tied by AnalyticsParam to its camelCase key.
/// </summary>
public enum AnalyticFloatParameterIds
{
	[AnalyticsParam("durationSecs")]
	DurationSecs,
	[AnalyticsParam("meanReward")]
	MeanReward,
	[AnalyticsParam("meanPositiveReward")]
	MeanPositiveReward,
	[AnalyticsParam("meanNegativeReward")]
	MeanNegativeReward,
	[AnalyticsParam("zoomLevel")]
	ZoomLevel
}
