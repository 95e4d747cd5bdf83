/*
 * Wraps Unity Gaming Services analytics: Initialize must complete before reports are delivered,
 * and StartReport builds a Report that gathers named parameters in a pooled dictionary. Send
 * passes the event id and parameters to the service, while Dispose returns the dictionary. Because
 * Send quietly does nothing while Analytics is unset, reports made before or after a failed
 * Initialize are dropped rather than raising errors.
 */
using System;
using System.Threading.Tasks;
using BrivoRo.Animo.Tools;
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine;


public static class AnalyticsManager
{
    /// <summary>
    /// Three states: false means not initialized or the last attempt failed, null means an
    /// initialization is in progress, and true means it succeeded.
    /// </summary>
    private static bool? _DidInitialize = false;
    
    public static bool DidInitialize => _DidInitialize == true;
    
    // Internal API services
    public static IAnalyticsService Analytics{ get; private set; }


    public static async Task Initialize()
    {
        if (_DidInitialize == null) throw new Exception("Already initializing");
        if (_DidInitialize == true) throw new Exception("Already initialized");
        // Marking the state as in progress before the first await rejects a second call made while
        // services are still starting.
        _DidInitialize = null;
        try
        {
            var initializationOptions = new InitializationOptions();
            await UnityServices.InitializeAsync(initializationOptions);


            // The consent result is discarded; only the exception path matters here.
            var _ = await AnalyticsService.Instance.CheckForRequiredConsents();

            Analytics = AnalyticsService.Instance;
        }
        catch (ConsentCheckException e)
        {
            // Something went wrong when checking the GeoIP, check the e.Reason and handle appropriately.
            Debug.LogError("Could Not set up Consent. Check :" + e.Reason);
            throw;
        }
        finally
        {
            // This runs on both success and failure, so a throwing attempt leaves the state false
            // and Initialize can be tried again. The success path then sets it to true below.
            _DidInitialize = false;
        }

        _DidInitialize = true;
    }



    /// <summary>
    /// The caller owns the returned Report and should dispose it, e.g. with a using statement, so
    /// the pooled dictionary is handed back.
    /// </summary>
    public static Report StartReport(string eventId) => new (eventId);
    public struct Report : IDisposable
    {
        private readonly string _eventId;
        private PooledDict<string, object> _parameters;

        public Report(string eventId)
        {
            _eventId = eventId;
            _parameters = PooledDict<string, object>.Acquire();
        }

        
        public void AddParameter(AnalyticStringParameterIds id, string value)
        {
            // The dictionary key is the UnityAnalyticsName attribute on the enum value, not the
            // enum name.
            _parameters.Dict.Add(id.GetAttribute().UnityAnalyticsName, value);
        }

        public void AddParameter(AnalyticBoolParameterIds id, bool value)
        {
            _parameters.Dict.Add(id.GetAttribute().UnityAnalyticsName, value);
        }

        public void AddParameter(AnalyticFloatParameterIds id, float value)
        {
            _parameters.Dict.Add(id.GetAttribute().UnityAnalyticsName, value);
        }

        public void AddParameter(AnalyticIntParameterIds id, int value)
        {
            _parameters.Dict.Add(id.GetAttribute().UnityAnalyticsName, value);
        }

        public void Send()
        {
            // Reports stay harmless before initialization: sending is skipped when there is no
            // analytics service.
            if (Analytics == null) return;
            
            // A default Report has a null event id, so this throws once analytics is set up.
            if (string.IsNullOrEmpty(_eventId)) throw new InvalidOperationException("Report is disposed or not initialized");
            
            Analytics.CustomData(_eventId, _parameters.Dict);
        }


        public void Dispose()
        {
            _parameters.Dispose();
        }
    }


}
