/// <summary>
/// Boolean analytics parameters, each tagged with its string key through AnalyticsParam.
/// </summary>
public enum AnalyticBoolParameterIds
{
	[AnalyticsParam("enabled")]
	Enabled,
	[AnalyticsParam("didSucceed")]
	DidSucceed
}
