/*
 * Tags each value of the four parameter id enums with an analytics name and caches those
 * attributes. The static constructor runs once, passes every value of each enum through
 * GetEnumValueAttribute and stores the result, so later GetAttribute calls are dictionary reads
 * rather than reflection.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Holds the name passed as the attribute argument, so [AnalyticsParam("x")] gives
/// UnityAnalyticsName "x".
/// </summary>
public class AnalyticsParamAttribute : Attribute {
  public readonly string UnityAnalyticsName;

  public AnalyticsParamAttribute(string unityAnalyticsName) {
    UnityAnalyticsName = unityAnalyticsName;
  }
}

internal static class AnalyticsExtensions {
  private static readonly Dictionary<AnalyticStringParameterIds, AnalyticsParamAttribute> StringParams =
    new Dictionary<AnalyticStringParameterIds, AnalyticsParamAttribute>();

  private static readonly Dictionary<AnalyticBoolParameterIds, AnalyticsParamAttribute> BoolParams =
    new Dictionary<AnalyticBoolParameterIds, AnalyticsParamAttribute>();

  private static readonly Dictionary<AnalyticFloatParameterIds, AnalyticsParamAttribute> FloatParams =
    new Dictionary<AnalyticFloatParameterIds, AnalyticsParamAttribute>();

  private static readonly Dictionary<AnalyticIntParameterIds, AnalyticsParamAttribute> IntParams =
    new Dictionary<AnalyticIntParameterIds, AnalyticsParamAttribute>();

  /// <summary>
  /// Values that lack the attribute are stored as null. If an enum has two members with the same
  /// underlying value, Enum.GetValues yields it twice and Add throws, which fails the type
  /// initializer.
  /// </summary>
  static AnalyticsExtensions() {
    foreach (AnalyticStringParameterIds id in Enum.GetValues(typeof(AnalyticStringParameterIds))) {
      StringParams.Add(id, id.GetEnumValueAttribute<AnalyticsParamAttribute>());
    }

    foreach (AnalyticBoolParameterIds id in Enum.GetValues(typeof(AnalyticBoolParameterIds))) {
      BoolParams.Add(id, id.GetEnumValueAttribute<AnalyticsParamAttribute>());
    }

    foreach (AnalyticFloatParameterIds id in Enum.GetValues(typeof(AnalyticFloatParameterIds))) {
      FloatParams.Add(id, id.GetEnumValueAttribute<AnalyticsParamAttribute>());
    }

    foreach (AnalyticIntParameterIds id in Enum.GetValues(typeof(AnalyticIntParameterIds))) {
      IntParams.Add(id, id.GetEnumValueAttribute<AnalyticsParamAttribute>());
    }
  }

  /// <summary>
  /// Returns null for an id not in the dictionary, such as an int cast outside the enum. Declared
  /// values without the attribute also give null, because null was stored for them.
  /// </summary>
  public static AnalyticsParamAttribute GetAttribute(this AnalyticStringParameterIds id) {
    return StringParams.TryGetValue(id, out var param) ? param : null;
  }

  public static AnalyticsParamAttribute GetAttribute(this AnalyticBoolParameterIds id) {
    return BoolParams.TryGetValue(id, out var param) ? param : null;
  }
  public static AnalyticsParamAttribute GetAttribute(this AnalyticFloatParameterIds id) {
    return FloatParams.TryGetValue(id, out var param) ? param : null;
  }
  public static AnalyticsParamAttribute GetAttribute(this AnalyticIntParameterIds id) {
    return IntParams.TryGetValue(id, out var param) ? param : null;
  }

  /// <summary>
  /// Retrieves an attribute on an enum value
  /// </summary>
  public static T GetEnumValueAttribute<T>(this Enum enumVal) where T:Attribute
  {
    var enumType = enumVal.GetType();
    // GetMember looks the value up by name. For a value cast from an undeclared number, ToString
    // gives digits, GetMember returns an empty array and memInfo[0] throws. The static constructor
    // passes only declared values.
    var memInfo = enumType.GetMember(enumVal.ToString());
    var attributes = memInfo[0].GetCustomAttributes(typeof(T),false);
    // Only the first matching attribute is used, inherited attributes are not searched, and
    // default(T) is null when none is present.
    return attributes.Length > 0 ? (T)attributes[0] : default(T);
  }
}
